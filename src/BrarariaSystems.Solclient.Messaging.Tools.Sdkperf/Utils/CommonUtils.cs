namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Helpers shared by the program and the threads.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// "" when every message the API handed out has been disposed, else what leaked.
        /// </summary>
        public static string CheckMsgPoolAllocsZero()
        {
            long outstanding = ContextFactory.Instance.OutstandingMessageCount;
            return (outstanding == 0) ? "" : string.Format("{0} API messages were never disposed.", outstanding);
        }

        /// <summary>
        /// Whether the extra-properties list (key=value entries) has the key.
        /// </summary>
        public static bool EplKeyIsPresent(string[] list, string key)
        {
            return EplGetValue(list, key) != null;
        }

        /// <summary>
        /// The value of the key in the extra-properties list (key=value entries), or null.
        /// </summary>
        public static string EplGetValue(string[] list, string key)
        {
            foreach (string entry in list)
            {
                if (entry.StartsWith(key + "=", System.StringComparison.Ordinal))
                {
                    return entry.Substring(key.Length + 1);
                }
            }
            return null;
        }
    }
}
