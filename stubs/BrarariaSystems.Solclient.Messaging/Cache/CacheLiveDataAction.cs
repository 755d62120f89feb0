// Stand-in for the messaging API's cache request option: what happens to live messages on a topic
// while a cache request for it is outstanding.
namespace BrarariaSystems.Solclient.Messaging.Cache
{
    /// <summary>
    /// Handling of live data that arrives during a cache request.
    /// </summary>
    public enum CacheLiveDataAction
    {
        /// <summary>Live messages are delivered at once, beside the cached ones.</summary>
        FlowThru,

        /// <summary>A live message on the topic completes the request in place of cached data.</summary>
        FulfillRequest,

        /// <summary>Live messages are held back and delivered after the request completes.</summary>
        QueueRequest
    }
}
