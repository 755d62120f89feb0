// Stand-in for the message broker the API connects to: one in-process broker per process, started
// by ContextFactory.Init and cleared by ContextFactory.Cleanup, plus the per-session dispatcher
// thread that calls the application's handlers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.XPath;
using BrarariaSystems.Solclient.Messaging.Cache;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// The process-wide broker: its contexts and its connected clients by name. Routing state
    /// (subscriptions, endpoints, caches) lives here too, under the same lock.
    /// </summary>
    internal sealed partial class Broker
    {
        // What this broker offers; compression is off because nothing is sent over a wire.
        internal static readonly IReadOnlyDictionary<CapabilityType, object> Capabilities = new Dictionary<CapabilityType, object>
        {
            [CapabilityType.PUB_GUARANTEED] = true,
            [CapabilityType.SUB_FLOW_GUARANTEED] = true,
            [CapabilityType.TEMP_ENDPOINT] = true,
            [CapabilityType.JNDI] = false,
            [CapabilityType.COMPRESSION] = false,
            [CapabilityType.SUPPORTS_XPE_SUBSCRIPTIONS] = true
        };

        private readonly object sync = new object();
        private readonly List<ContextImpl> contexts = new List<ContextImpl>();
        private readonly Dictionary<string, SessionImpl> clients = new Dictionary<string, SessionImpl>();
        private bool shutDown;

        // Replaced whole under the lock, so senders read a consistent set without taking it.
        private volatile Subscription[] subscriptions = Array.Empty<Subscription>();
        private int deliverToOneTurn;
        private readonly Dictionary<string, CacheStore> caches = new Dictionary<string, CacheStore>();
        private volatile CacheStore[] cacheFeed = Array.Empty<CacheStore>();

        internal ContextImpl CreateContext()
        {
            lock (sync)
            {
                if (shutDown)
                {
                    throw new OperationErrorException(SDKErrorSubCode.InitNotCalled, 0, "ContextFactory.Cleanup was called");
                }
                ContextImpl context = new ContextImpl(this);
                contexts.Add(context);
                return context;
            }
        }

        internal void Forget(ContextImpl context)
        {
            lock (sync)
            {
                contexts.Remove(context);
            }
        }

        internal void Register(SessionImpl session)
        {
            lock (sync)
            {
                if (!clients.TryAdd(session.ClientName, session))
                {
                    throw new OperationErrorException(SDKErrorSubCode.ClientNameAlreadyInUse, 403, "Client Name Already In Use: " + session.ClientName);
                }
            }
        }

        internal void Rename(SessionImpl session, string clientName)
        {
            lock (sync)
            {
                if (clientName == session.ClientName)
                {
                    return;
                }
                if (!clients.TryAdd(clientName, session))
                {
                    throw new OperationErrorException(SDKErrorSubCode.ClientNameAlreadyInUse, 403, "Client Name Already In Use: " + clientName);
                }
                clients.Remove(session.ClientName);
            }
        }

        internal void Unregister(SessionImpl session)
        {
            lock (sync)
            {
                clients.Remove(session.ClientName);
                subscriptions = subscriptions.Where(s => s.Owner != session).ToArray();
                ReleaseEndpoints(session);
            }
            foreach (CacheRequest outstanding in session.CacheRequests.Values)
            {
                outstanding.Complete(CacheRequestResult.Error, null);
            }
        }

        /// <summary>
        /// The store of a cache name, made on first use and fed from then on; it keeps at least
        /// <paramref name="perTopic"/> messages per topic.
        /// </summary>
        internal CacheStore Cache(string name, int perTopic)
        {
            lock (sync)
            {
                if (!caches.TryGetValue(name ?? "", out CacheStore store))
                {
                    caches[name ?? ""] = store = new CacheStore();
                    cacheFeed = caches.Values.ToArray();
                }
                store.Widen(perTopic);
                return store;
            }
        }

        /// <summary>
        /// Adds a subscription for the requester or the named connected client; returns the consumer
        /// id of the new or already present subscription.
        /// </summary>
        internal long Subscribe(SessionImpl requester, string expression, bool isXpe, string clientName)
        {
            lock (sync)
            {
                SessionImpl owner = Owner(requester, clientName);
                Subscription present = subscriptions.FirstOrDefault(s => s.IsSame(owner, expression, isXpe));
                if (present != null)
                {
                    return present.ConsumerId;
                }
                Subscription added = new Subscription(owner, expression, isXpe, owner.NextConsumerId());
                subscriptions = subscriptions.Append(added).ToArray();
                return added.ConsumerId;
            }
        }

        internal void Unsubscribe(SessionImpl requester, string expression, bool isXpe, string clientName)
        {
            lock (sync)
            {
                SessionImpl owner = Owner(requester, clientName);
                subscriptions = subscriptions.Where(s => !s.IsSame(owner, expression, isXpe)).ToArray();
            }
        }

        private SessionImpl Owner(SessionImpl requester, string clientName)
        {
            requester.ThrowIfDown();
            if (string.IsNullOrEmpty(clientName))
            {
                return requester;
            }
            if (!clients.TryGetValue(clientName, out SessionImpl owner))
            {
                throw new OperationErrorException(SDKErrorSubCode.UnknownClientName, 400, "Unknown Client Name: " + clientName);
            }
            return owner;
        }

        /// <summary>
        /// Routes the broker's copy of a sent message: guaranteed messages and any sent to a queue are
        /// spooled first, and topic messages then reach the matching subscribers unless refused.
        /// Returns 0 for direct messages, else the status for the publisher's acknowledgement (200)
        /// or rejection, with <paramref name="info"/> saying why.
        /// </summary>
        internal int Publish(MessageImpl message, out string info)
        {
            int status = 200;
            info = "OK";
            if (message.DeliveryMode != MessageDeliveryMode.Direct || message.Destination is IQueue)
            {
                lock (spool)
                {
                    status = SpoolLocked(new[] { message }, out info);
                }
            }
            if (status == 200 && message.Destination is ITopic)
            {
                RouteToSubscribers(message);
            }
            return message.DeliveryMode == MessageDeliveryMode.Direct ? 0 : status;
        }

        /// <summary>
        /// Feeds the caches and gives each session with a matching subscription one copy, listing
        /// the consumer ids of all its subscriptions that matched.
        /// </summary>
        private void RouteToSubscribers(MessageImpl message)
        {
            foreach (CacheStore store in cacheFeed)
            {
                store.Add(message);
            }
            string topic = message.Destination.Name;
            XPathNavigator xml = null;
            bool parsed = false;
            Dictionary<SessionImpl, List<long>> hits = null;
            foreach (Subscription subscription in subscriptions)
            {
                if (subscription.Owner == message.Publisher && subscription.Owner.NoLocal)
                {
                    continue;
                }
                if (subscription.IsXpe && !parsed)
                {
                    xml = Subscription.ParseXml(message.XmlContent);
                    parsed = true;
                }
                if (subscription.IsXpe ? subscription.MatchesXml(xml) : subscription.MatchesTopic(topic))
                {
                    hits ??= new Dictionary<SessionImpl, List<long>>();
                    if (!hits.TryGetValue(subscription.Owner, out List<long> consumerIds))
                    {
                        hits[subscription.Owner] = consumerIds = new List<long>();
                    }
                    consumerIds.Add(subscription.ConsumerId);
                }
            }
            if (hits == null)
            {
                return;
            }
            if (message.DeliverToOne)
            {
                KeyValuePair<SessionImpl, List<long>> chosen = hits.ElementAt((int)((uint)Interlocked.Increment(ref deliverToOneTurn) % hits.Count));
                chosen.Key.DeliverDirect(message, chosen.Value);
                return;
            }
            foreach (KeyValuePair<SessionImpl, List<long>> hit in hits)
            {
                hit.Key.DeliverDirect(message, hit.Value);
            }
        }

        /// <summary>
        /// Disposes every context; contexts disposing themselves meanwhile take the lock on their own.
        /// </summary>
        internal void Shutdown()
        {
            ContextImpl[] toDispose;
            lock (sync)
            {
                shutDown = true;
                toDispose = contexts.ToArray();
            }
            foreach (ContextImpl context in toDispose)
            {
                context.Dispose();
            }
        }
    }

    /// <summary>
    /// One thread running posted work in order, so a session's handlers are called asynchronously
    /// and never two at once.
    /// </summary>
    internal sealed class Dispatcher : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        internal Dispatcher(string name)
        {
            thread = new Thread(Run) { IsBackground = true, Name = "dispatch " + name };
            thread.Start();
        }

        /// <summary>
        /// Work queued and not yet started.
        /// </summary>
        internal int Backlog => work.Count;

        /// <summary>
        /// Queues work; false once the dispatcher is stopped, so the caller can release what the work
        /// would have handed over.
        /// </summary>
        internal bool Post(Action action)
        {
            try
            {
                work.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void Run()
        {
            foreach (Action action in work.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // A failing handler must not stop the calls queued behind it.
                    ContextFactory.Instance.Log(SolLogLevel.Error, "handler threw: " + e);
                }
            }
        }

        /// <summary>
        /// Runs what was posted before, then stops; from a handler it returns at once, since the
        /// thread cannot wait for itself.
        /// </summary>
        public void Dispose()
        {
            work.CompleteAdding();
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }
    }
}
