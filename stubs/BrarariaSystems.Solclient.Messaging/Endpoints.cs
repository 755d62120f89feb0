// Stand-in for the messaging API's endpoint settings and queue browsing.
using System;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Settings of a queue or topic endpoint.
    /// </summary>
    public class EndpointProperties
    {
        /// <summary>
        /// What clients other than the owner may do with the endpoint.
        /// </summary>
        public enum EndpointPermission
        {
            None,
            ReadOnly,
            Consume,
            ModifyTopic,
            Delete
        }

        /// <summary>
        /// Whether one consumer at a time (exclusive) or several in turn receive its messages.
        /// </summary>
        public enum EndpointAccessType
        {
            Exclusive,
            NonExclusive
        }

        /// <summary>
        /// Whether a publisher hears of messages discarded because the endpoint is full.
        /// </summary>
        public enum EndpointDiscardBehavior
        {
            NotifySenderOn,
            NotifySenderOff
        }
    }

    /// <summary>
    /// Settings of a queue browser.
    /// </summary>
    public class BrowserProperties
    {
        /// <summary>
        /// Reconnect attempts of the browser's flow.
        /// </summary>
        public int MaxReconnectTries { get; set; }

        /// <summary>
        /// Wait between reconnect attempts, in milliseconds.
        /// </summary>
        public int ReconnectRetryIntervalMs { get; set; }

        /// <summary>
        /// Only messages matching this selector are browsed; null browses all.
        /// </summary>
        public string Selector { get; set; }
    }

    /// <summary>
    /// Reads a queue's messages without consuming them.
    /// </summary>
    public interface IBrowser : IDisposable
    {
        /// <summary>
        /// The next message not yet browsed, or null when none is there now; messages that arrive
        /// later are returned by later calls.
        /// </summary>
        IMessage GetNextNoWait();

        /// <summary>
        /// Deletes a browsed message from the queue.
        /// </summary>
        void Remove(IMessage message);
    }
}
