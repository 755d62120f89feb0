// Stand-in for the messaging API's cache sessions: requests answered from a per-cache-name store of
// the last messages published on each topic in the process, with live-data handling, timeouts and
// cancellation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrarariaSystems.Solclient.Messaging.Cache
{
    /// <summary>
    /// Settings of a cache session.
    /// </summary>
    public class CacheSessionProperties
    {
        /// <summary>
        /// The cache to ask. The broker keeps one store per name, fed by every topic message published
        /// in the process from the moment the first cache session with that name is created.
        /// </summary>
        public string CacheName { get; set; }

        /// <summary>
        /// Most messages per topic a request returns (the newest ones); the store keeps as many as the
        /// largest value asked for that name. Values below 1 mean 1.
        /// </summary>
        public int MaxMessagesPerTopic { get; set; } = 1;

        /// <summary>Only messages at most this many seconds old are returned; 0 or less for any age.</summary>
        public int MaxAgeSeconds { get; set; }

        /// <summary>A request not answered within this time completes as timed out.</summary>
        public int TimeoutMs { get; set; } = 10000;
    }

    /// <summary>
    /// How a cache request ended.
    /// </summary>
    public enum CacheRequestResult
    {
        /// <summary>Cached data was delivered, or a live message fulfilled the request.</summary>
        Ok,

        /// <summary>The cache held nothing on the topic (within the age and sequence limits).</summary>
        IncompleteNoData,

        /// <summary>Data was delivered but some of it is suspect: its publisher has disconnected.</summary>
        IncompleteSuspect,

        /// <summary>No answer within the timeout.</summary>
        IncompleteTimeout,

        /// <summary>Cancelled by <see cref="ICacheSession.CancelCacheRequests"/> or disposal.</summary>
        IncompleteCancelled,

        /// <summary>The session went down before the answer.</summary>
        Error,

        /// <summary>Returned by a request that does not wait; the completion event tells the end.</summary>
        InProgress
    }

    /// <summary>
    /// The end of a cache request sent without waiting for confirmation.
    /// </summary>
    public sealed class CacheRequestEventArgs : EventArgs
    {
        internal CacheRequestEventArgs(CacheRequestResult result)
        {
            Result = result;
        }

        /// <summary>How it ended.</summary>
        public CacheRequestResult Result { get; }
    }

    /// <summary>
    /// Asks a cache for the last messages on topics. Cached messages reach the session's message
    /// handler with <see cref="IMessage.CacheStatus"/> Cached or Suspect.
    /// Disposing it cancels its outstanding requests.
    /// </summary>
    public interface ICacheSession : IDisposable
    {
        /// <summary>
        /// Requests the cached messages on the topic (wildcards allowed), optionally subscribing to it
        /// first. Live messages on the topic meanwhile are handled as <paramref name="liveDataAction"/>
        /// says. Sequence bounds of -1 leave that side open; with a bound set, only messages whose
        /// sequence number lies within are returned. Waiting returns the result and raises no
        /// event; otherwise it returns InProgress and the completion event follows the delivered
        /// messages.
        /// </summary>
        /// <exception cref="OperationErrorException">SessionNotConnected, or ParamConflict when a request with that id is outstanding.</exception>
        CacheRequestResult SendCacheRequest(long requestId, ITopic topic, bool subscribe, CacheLiveDataAction liveDataAction, bool waitForConfirm, long minSequenceNumber = -1, long maxSequenceNumber = -1);

        /// <summary>
        /// Ends every outstanding request as IncompleteCancelled; answers that arrive later are
        /// discarded and counted in <see cref="SessionRxStat.CacheResponsesDiscarded"/>.
        /// </summary>
        void CancelCacheRequests();
    }

    /// <summary>
    /// A cache's store: the last messages published on each topic, newest last.
    /// </summary>
    internal sealed class CacheStore
    {
        private readonly Dictionary<string, Queue<(MessageImpl Message, DateTime At)>> topics = new Dictionary<string, Queue<(MessageImpl, DateTime)>>();
        private int depth = 1;

        internal void Widen(int perTopic)
        {
            lock (topics)
            {
                depth = Math.Max(depth, perTopic);
            }
        }

        internal void Add(MessageImpl message)
        {
            lock (topics)
            {
                if (!topics.TryGetValue(message.Destination.Name, out Queue<(MessageImpl, DateTime)> kept))
                {
                    topics[message.Destination.Name] = kept = new Queue<(MessageImpl, DateTime)>();
                }
                kept.Enqueue((message, DateTime.UtcNow));
                while (kept.Count > depth)
                {
                    kept.Dequeue();
                }
            }
        }

        /// <summary>
        /// The newest messages per matching topic within the age and sequence limits.
        /// </summary>
        internal List<MessageImpl> Find(Subscription request, int perTopic, int maxAgeSeconds, long minSequence, long maxSequence)
        {
            DateTime oldest = maxAgeSeconds > 0 ? DateTime.UtcNow.AddSeconds(-maxAgeSeconds) : DateTime.MinValue;
            lock (topics)
            {
                return topics.Where(t => request.MatchesTopic(t.Key))
                    .SelectMany(t => t.Value
                        .Where(e => e.At >= oldest
                            && (minSequence < 0 || e.Message.SequenceNumber >= minSequence)
                            && (maxSequence < 0 || (e.Message.SequenceNumber >= 0 && e.Message.SequenceNumber <= maxSequence)))
                        .TakeLast(perTopic)
                        .Select(e => e.Message))
                    .ToList();
            }
        }
    }

    /// <summary>
    /// One outstanding request; ends once, by its answer, a live message, timeout, cancel or error.
    /// </summary>
    internal sealed class CacheRequest
    {
        private readonly CacheSessionImpl owner;
        private readonly List<MessageImpl> heldLive = new List<MessageImpl>();
        private Timer timer;
        private bool finished;

        internal CacheRequest(CacheSessionImpl owner, long id, ITopic topic, CacheLiveDataAction action, bool waiting)
        {
            this.owner = owner;
            Id = id;
            Action = action;
            Waiting = waiting;
            Matcher = new Subscription(null, topic.Name, false, 0);
        }

        internal long Id { get; }

        internal CacheLiveDataAction Action { get; }

        internal bool Waiting { get; }

        internal Subscription Matcher { get; }

        internal CacheRequestResult Result { get; private set; } = CacheRequestResult.InProgress;

        internal ManualResetEventSlim Done { get; } = new ManualResetEventSlim();

        internal void Start(int timeoutMs)
        {
            timer = new Timer(_ => Complete(CacheRequestResult.IncompleteTimeout, null), null, timeoutMs, Timeout.Infinite);
        }

        /// <summary>
        /// Takes a live message on the requested topic while outstanding: held back (QueueRequest) or
        /// ending the request after it is delivered (FulfillRequest). False when it is not taken.
        /// </summary>
        internal bool TakeLive(MessageImpl live)
        {
            if (Action == CacheLiveDataAction.FlowThru || !Matcher.MatchesTopic(live.Destination.Name))
            {
                return false;
            }
            lock (heldLive)
            {
                if (finished)
                {
                    return false;
                }
                if (Action == CacheLiveDataAction.QueueRequest)
                {
                    heldLive.Add(live);
                    return true;
                }
            }
            owner.Session.DeliverToHandler(live);
            Complete(CacheRequestResult.Ok, null);
            return true;
        }

        /// <summary>
        /// Ends the request: delivers the cached messages and then the held live ones, and tells the
        /// waiter or raises the event. An answer after the end is discarded and counted.
        /// </summary>
        internal void Complete(CacheRequestResult result, List<MessageImpl> cached)
        {
            lock (heldLive)
            {
                if (finished)
                {
                    if (cached != null)
                    {
                        Interlocked.Increment(ref owner.Session.RxStats[(int)SessionRxStat.CacheResponsesDiscarded]);
                    }
                    return;
                }
                finished = true;
                Result = result;
            }
            timer?.Dispose();
            owner.Session.CacheRequests.TryRemove((owner, Id), out _);
            foreach (MessageImpl message in cached ?? Enumerable.Empty<MessageImpl>())
            {
                MessageImpl copy = message.Copy(true);
                copy.CacheStatus = message.Publisher.IsConnected ? MessageCacheStatus.Cached : MessageCacheStatus.Suspect;
                copy.ConsumerIds = null;
                owner.Session.DeliverToHandler(copy);
            }
            heldLive.ForEach(owner.Session.DeliverToHandler);
            if (!Waiting)
            {
                owner.Raise(new CacheRequestEventArgs(result));
            }
            Done.Set();
        }
    }

    internal sealed class CacheSessionImpl : ICacheSession
    {
        private readonly CacheSessionProperties properties;
        private readonly CacheStore store;
        private readonly EventHandler<CacheRequestEventArgs> completionHandler;

        internal CacheSessionImpl(SessionImpl session, CacheSessionProperties properties, CacheStore store, EventHandler<CacheRequestEventArgs> completionHandler)
        {
            Session = session;
            this.properties = properties;
            this.store = store;
            this.completionHandler = completionHandler;
        }

        internal SessionImpl Session { get; }

        public CacheRequestResult SendCacheRequest(long requestId, ITopic topic, bool subscribe, CacheLiveDataAction liveDataAction, bool waitForConfirm, long minSequenceNumber = -1, long maxSequenceNumber = -1)
        {
            Session.ThrowIfDown();
            CacheRequest request = new CacheRequest(this, requestId, topic, liveDataAction, waitForConfirm);
            if (!Session.CacheRequests.TryAdd((this, requestId), request))
            {
                throw new OperationErrorException(SDKErrorSubCode.ParamConflict, 0, "cache request " + requestId + " is outstanding");
            }
            if (subscribe)
            {
                Session.Subscribe(topic);
            }
            request.Start(properties.TimeoutMs);
            // The cache answers on its own thread, as a remote cache would, so live messages and the
            // timeout can overtake it.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                List<MessageImpl> found = store.Find(request.Matcher, Math.Max(1, properties.MaxMessagesPerTopic), properties.MaxAgeSeconds, minSequenceNumber, maxSequenceNumber);
                CacheRequestResult result = found.Count == 0 ? CacheRequestResult.IncompleteNoData
                    : found.Any(m => !m.Publisher.IsConnected) ? CacheRequestResult.IncompleteSuspect
                    : CacheRequestResult.Ok;
                request.Complete(result, found);
            });
            if (!waitForConfirm)
            {
                return CacheRequestResult.InProgress;
            }
            request.Done.Wait();
            return request.Result;
        }

        public void CancelCacheRequests()
        {
            foreach (CacheRequest request in Session.CacheRequests.Where(entry => entry.Key.Owner == this).Select(entry => entry.Value).ToList())
            {
                request.Complete(CacheRequestResult.IncompleteCancelled, null);
            }
        }

        public void Dispose()
        {
            CancelCacheRequests();
        }

        internal void Raise(CacheRequestEventArgs args)
        {
            Session.Post(() => completionHandler?.Invoke(this, args));
        }
    }
}
