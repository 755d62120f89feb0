using System;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Helper
{
    /// <summary>
    /// Destinations as the tool's options and message lists name them. A plain name is a topic; in
    /// a topic list, a name starting with QueuePrefix stands for the queue it names.
    /// </summary>
    public static class Destination
    {
        /// <summary>
        /// Marks a topic-list entry as a queue.
        /// </summary>
        public const string QueuePrefix = "#queue/";

        /// <summary>
        /// The topic, or the queue a QueuePrefix name stands for.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The name is QueuePrefix with no queue name.</exception>
        public static IDestination TopicFromEncodedName(string encodedName)
        {
            if (!encodedName.StartsWith(QueuePrefix, StringComparison.Ordinal))
            {
                return ContextFactory.Instance.CreateTopic(encodedName);
            }
            if (encodedName.Length == QueuePrefix.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(encodedName), encodedName, "The name holds no queue name.");
            }
            return ContextFactory.Instance.CreateQueue(encodedName.Substring(QueuePrefix.Length));
        }

        /// <summary>
        /// The queue; a temporary queue when the name is a temporary queue's name.
        /// </summary>
        public static IDestination QueueFromEncodedName(string encodedName)
        {
            string name = encodedName.StartsWith(QueuePrefix, StringComparison.Ordinal)
                ? encodedName.Substring(QueuePrefix.Length) : encodedName;
            return ContextFactory.Instance.CreateQueue(name);
        }

        /// <summary>
        /// The name that TopicFromEncodedName or QueueFromEncodedName turn back into an equal
        /// destination.
        /// </summary>
        public static string GetEncodedName(IDestination destination)
        {
            return (destination is IQueue) ? QueuePrefix + destination.Name : destination.Name;
        }
    }
}
