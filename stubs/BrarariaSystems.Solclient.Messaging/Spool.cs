// Stand-in for the broker's guaranteed messaging: queues and topic endpoints holding messages until
// they are settled, publisher acknowledgements, consumer flows with windows, selectors, active flow
// indication, redelivery, replay and queue browsing, and the queues configured on the broker. All of
// it is guarded by one lock, the spool lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrarariaSystems.Solclient.Messaging
{
    internal sealed partial class Broker
    {
        private readonly object spool = new object();
        // Keyed by the endpoint objects, which are equal when of the same kind and name.
        private readonly Dictionary<IEndpoint, Endpoint> endpoints = new Dictionary<IEndpoint, Endpoint>();
        private readonly string instance = Guid.NewGuid().ToString("N").Substring(0, 12);
        private long nextMessageId;
        private long nextReplicationId;

        /// <summary>
        /// Starts with the queues a broker's administrator configured, which outlive the clients of
        /// any one process: the comma-separated names in the environment variable BROKER_QUEUES,
        /// owned by no client.
        /// </summary>
        internal Broker()
        {
            foreach (string name in (Environment.GetEnvironmentVariable("BROKER_QUEUES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                QueueImpl queue = new QueueImpl(name);
                endpoints[queue] = new Endpoint(queue, new EndpointProperties(), null, null);
            }
        }

        /// <summary>
        /// Creates an endpoint owned by the requester; a temporary one goes when the requester leaves.
        /// </summary>
        internal void Provision(SessionImpl requester, IEndpoint endpoint, EndpointProperties properties, bool temporary)
        {
            requester.ThrowIfDown();
            lock (spool)
            {
                if (endpoints.ContainsKey(endpoint))
                {
                    throw new OperationErrorException(SDKErrorSubCode.EndpointAlreadyExists, 400, "Already Exists: " + endpoint.Name);
                }
                endpoints[endpoint] = new Endpoint(endpoint, properties ?? new EndpointProperties(), requester.ClientName, temporary ? requester : null);
            }
        }

        internal void Deprovision(SessionImpl requester, IEndpoint endpoint)
        {
            requester.ThrowIfDown();
            lock (spool)
            {
                Delete(Find(endpoint, requester, EndpointProperties.EndpointPermission.Delete), "Endpoint Deprovisioned");
            }
        }

        /// <summary>
        /// Adds or removes a topic subscription of a queue.
        /// </summary>
        internal void MapTopic(SessionImpl requester, IQueue queue, ITopic topic, bool add)
        {
            requester.ThrowIfDown();
            lock (spool)
            {
                Endpoint found = Find(queue, requester, EndpointProperties.EndpointPermission.ModifyTopic);
                found.Topics.RemoveAll(s => s.Expression == topic.Name);
                if (add)
                {
                    found.Topics.Add(new Subscription(null, topic.Name, false, 0));
                }
            }
        }

        /// <summary>
        /// Removes a topic endpoint's topic and the messages it kept; it must have no flow bound.
        /// </summary>
        internal void UnsubscribeEndpoint(SessionImpl requester, ITopicEndpoint endpoint)
        {
            requester.ThrowIfDown();
            lock (spool)
            {
                Endpoint found = Find(endpoint, requester, EndpointProperties.EndpointPermission.ModifyTopic);
                if (found.Flows.Count > 0)
                {
                    throw new OperationErrorException(SDKErrorSubCode.ParamConflict, 400, "Endpoint In Use: " + endpoint.Name);
                }
                found.Bind(null, null, null);
            }
        }

        internal FlowImpl CreateFlow(SessionImpl session, FlowProperties properties, IEndpoint endpoint, ITopic topic, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler, TransactedSessionImpl transaction = null)
        {
            session.ThrowIfDown();
            Func<MessageImpl, bool> selector = Selector.Compile(properties.Selector);
            lock (spool)
            {
                transaction?.Use();
                Endpoint found = Find(endpoint, session, EndpointProperties.EndpointPermission.Consume);
                if (!found.IsQueue)
                {
                    if (topic == null)
                    {
                        throw new OperationErrorException(SDKErrorSubCode.ParamNullIllegal, 0, "a topic endpoint flow needs a topic");
                    }
                    if (found.Topics.FirstOrDefault()?.Expression != topic.Name || found.SelectorText != properties.Selector)
                    {
                        if (found.Flows.Count > 0)
                        {
                            throw new OperationErrorException(SDKErrorSubCode.ParamConflict, 400, "Endpoint In Use With Another Topic: " + endpoint.Name);
                        }
                        found.Bind(topic.Name, properties.Selector, selector);
                    }
                    selector = null;
                }
                if (properties.ReplayStart != null)
                {
                    found.Replay(properties.ReplayStart, () => ++nextMessageId);
                }
                FlowImpl flow = new FlowImpl(this, session, found, properties, selector, messageHandler, flowEventHandler) { Transaction = transaction };
                found.Flows.Add(flow);
                flow.Active = !found.Exclusive || found.Flows.Count == 1;
                flow.Raise(FlowEvent.Up, 200, "OK");
                flow.RaiseActivity();
                found.Pump();
                return flow;
            }
        }

        /// <summary>
        /// Unbinds a flow: its unsettled messages become available again (a transacted flow's
        /// consumed ones stay with the transaction), a standby flow of an exclusive endpoint takes
        /// over, and a temporary endpoint is deleted.
        /// </summary>
        internal void CloseFlow(FlowImpl flow)
        {
            lock (spool)
            {
                Endpoint endpoint = flow.Endpoint;
                if (endpoint == null)
                {
                    return;
                }
                flow.Unbind();
                endpoint.Flows.Remove(flow);
                if (flow.Transaction != null)
                {
                    Recall(flow, endpoint);
                }
                else
                {
                    foreach (Spooled held in endpoint.Messages.Where(m => m.InFlightTo == flow))
                    {
                        held.InFlightTo = null;
                    }
                }
                if (endpoint.Temporary)
                {
                    Delete(endpoint, "Temporary Endpoint Unbound");
                    return;
                }
                if (flow.Active && endpoint.Exclusive && endpoint.Flows.Count > 0)
                {
                    endpoint.Flows[0].Active = true;
                    endpoint.Flows[0].RaiseActivity();
                }
                endpoint.Pump();
            }
        }

        internal void Settle(FlowImpl flow, long adMessageId, MessageOutcome outcome)
        {
            if ((outcome == MessageOutcome.Failed && !flow.Properties.RequiredOutcomeFailed) || (outcome == MessageOutcome.Rejected && !flow.Properties.RequiredOutcomeRejected))
            {
                throw new OperationErrorException(SDKErrorSubCode.OutcomeNotAllowed, 0, "the flow properties do not allow the outcome " + outcome);
            }
            lock (spool)
            {
                Endpoint endpoint = flow.Endpoint;
                if (endpoint == null || !endpoint.ById.TryGetValue(adMessageId, out LinkedListNode<Spooled> node) || node.Value.InFlightTo != flow)
                {
                    return;
                }
                node.Value.InFlightTo = null;
                flow.InFlight--;
                Interlocked.Increment(ref flow.Session.RxStats[(int)SessionRxStat.SettledAccepted + (int)outcome]);
                int maxRedelivery = endpoint.Properties.MaxMsgRedelivery;
                if (outcome != MessageOutcome.Failed || (maxRedelivery > 0 && node.Value.DeliveryCount > maxRedelivery))
                {
                    endpoint.Remove(node);
                }
                endpoint.Pump();
            }
        }

        internal void Resume(FlowImpl flow, bool started)
        {
            lock (spool)
            {
                flow.Started = started;
                flow.Endpoint?.Pump();
            }
        }

        /// <summary>
        /// Spools sent messages, each to the queue it names or to every endpoint whose topic matches:
        /// all of them, or none when an endpoint refuses one and the sender must be told. Returns 200,
        /// or the refusal's status with <paramref name="info"/> saying why. Call under the spool lock.
        /// </summary>
        private int SpoolLocked(IReadOnlyList<MessageImpl> messages, out string info)
        {
            List<(Endpoint Endpoint, MessageImpl Message)> plan = new List<(Endpoint, MessageImpl)>();
            Dictionary<Endpoint, long> planned = new Dictionary<Endpoint, long>();
            foreach (MessageImpl message in messages)
            {
                bool toQueue = message.Destination is IQueue;
                List<Endpoint> targets = endpoints.Values.Where(e => toQueue ? e.IsQueue && e.Name == message.Destination.Name : e.Wants(message)).ToList();
                if (toQueue && targets.Count == 0)
                {
                    info = "Unknown Queue";
                    return 503;
                }
                foreach (Endpoint endpoint in targets)
                {
                    string refusal = endpoint.Refusal(message, planned.GetValueOrDefault(endpoint), out int status);
                    if (refusal == null)
                    {
                        plan.Add((endpoint, message));
                        planned[endpoint] = planned.GetValueOrDefault(endpoint) + message.Size;
                    }
                    else if (toQueue || endpoint.Properties.DiscardBehavior == EndpointProperties.EndpointDiscardBehavior.NotifySenderOn)
                    {
                        info = refusal;
                        return status;
                    }
                }
            }
            foreach (MessageImpl message in messages)
            {
                message.ReplicationGroupMessageId = $"rmid1:{instance}-{++nextReplicationId:x16}";
            }
            foreach ((Endpoint endpoint, MessageImpl message) in plan)
            {
                endpoint.Enqueue(message, ++nextMessageId, true);
            }
            foreach (Endpoint endpoint in planned.Keys)
            {
                endpoint.Pump();
            }
            info = "OK";
            return 200;
        }

        /// <summary>
        /// Rolls back a leaving session's transactions, closes its flows and deletes its temporary
        /// endpoints.
        /// </summary>
        private void ReleaseEndpoints(SessionImpl session)
        {
            lock (spool)
            {
                foreach (TransactedSessionImpl transaction in transactions.Where(t => t.Session == session).ToList())
                {
                    CloseTransaction(transaction);
                }
                foreach (FlowImpl flow in BoundFlows(f => f.Session == session))
                {
                    CloseFlow(flow);
                }
                foreach (Endpoint endpoint in endpoints.Values.Where(e => e.TemporaryOwner == session).ToList())
                {
                    Delete(endpoint, "Temporary Endpoint Owner Left");
                }
            }
        }

        internal BrowserImpl CreateBrowser(SessionImpl session, IQueue queue, BrowserProperties properties)
        {
            session.ThrowIfDown();
            Func<MessageImpl, bool> selector = Selector.Compile(properties.Selector);
            lock (spool)
            {
                Find(queue, session, EndpointProperties.EndpointPermission.ReadOnly);
                return new BrowserImpl(this, session, queue, selector);
            }
        }

        /// <summary>
        /// The next message after the browser's last one that matches its selector, or null at the
        /// tail. Messages are held in id order, so later arrivals follow the last one browsed.
        /// </summary>
        internal IMessage Browse(BrowserImpl browser)
        {
            lock (spool)
            {
                Endpoint endpoint = Find(browser.Queue, browser.Session, EndpointProperties.EndpointPermission.ReadOnly);
                LinkedListNode<Spooled> node = browser.Cursor?.List == endpoint.Messages ? browser.Cursor.Next : endpoint.Messages.First;
                for (; node != null; node = node.Next)
                {
                    if (node.Value.Id > browser.LastId)
                    {
                        browser.Cursor = node;
                        browser.LastId = node.Value.Id;
                        if (browser.Selector == null || browser.Selector(node.Value.Message))
                        {
                            return node.Value.CopyOut();
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Deletes a browsed message from its queue, unless a flow holds it unsettled.
        /// </summary>
        internal void RemoveBrowsed(BrowserImpl browser, long adMessageId)
        {
            lock (spool)
            {
                Endpoint endpoint = Find(browser.Queue, browser.Session, EndpointProperties.EndpointPermission.Consume);
                if (endpoint.ById.TryGetValue(adMessageId, out LinkedListNode<Spooled> node) && node.Value.InFlightTo == null)
                {
                    endpoint.Remove(node);
                }
            }
        }

        private List<FlowImpl> BoundFlows(Func<FlowImpl, bool> which)
        {
            return endpoints.Values.SelectMany(e => e.Flows).Where(which).ToList();
        }

        private Endpoint Find(IEndpoint endpoint, SessionImpl requester, EndpointProperties.EndpointPermission needed)
        {
            if (!endpoints.TryGetValue(endpoint, out Endpoint found))
            {
                throw new OperationErrorException(SDKErrorSubCode.UnknownEndpoint, 503, "Unknown Endpoint: " + endpoint.Name);
            }
            if (!found.Allows(requester, needed))
            {
                throw new OperationErrorException(SDKErrorSubCode.PermissionNotAllowed, 403, "Permission Not Allowed: " + endpoint.Name);
            }
            return found;
        }

        private void Delete(Endpoint endpoint, string why)
        {
            endpoints.Remove(endpoint.Target);
            foreach (FlowImpl flow in endpoint.Flows)
            {
                flow.Unbind();
                flow.Raise(FlowEvent.Down, 503, why);
            }
            endpoint.Flows.Clear();
            endpoint.Bind(null, null, null);
        }
    }

    /// <summary>
    /// A message kept by an endpoint, with its delivery state.
    /// </summary>
    internal sealed class Spooled
    {
        internal Spooled(MessageImpl message, long id)
        {
            Message = message;
            Id = id;
        }

        internal MessageImpl Message { get; }

        internal long Id { get; }

        internal int DeliveryCount { get; set; }

        /// <summary>The flow holding it unsettled, or null when it is available.</summary>
        internal FlowImpl InFlightTo { get; set; }

        /// <summary>Whether a transacted flow's handler got this delivery of it.</summary>
        internal bool Handed { get; set; }

        /// <summary>
        /// A copy for the application (counted until disposed) carrying the broker's delivery state.
        /// </summary>
        internal MessageImpl CopyOut()
        {
            MessageImpl copy = Message.Copy(true);
            copy.ADMessageId = Id;
            copy.DeliveryCount = DeliveryCount;
            copy.Redelivered = DeliveryCount > 1;
            return copy;
        }
    }

    /// <summary>
    /// A queue or topic endpoint on the broker. Used only under the broker's spool lock.
    /// </summary>
    internal sealed class Endpoint
    {
        private const int ReplayLogSize = 10_000;

        private readonly Queue<(MessageImpl Message, DateTime SpooledAt)> replayLog = new Queue<(MessageImpl, DateTime)>();
        private Func<MessageImpl, bool> selector;
        private long bytes;
        private int turn;

        internal Endpoint(IEndpoint endpoint, EndpointProperties properties, string ownerName, SessionImpl temporaryOwner)
        {
            Target = endpoint;
            Properties = properties.Copy();
            OwnerName = ownerName;
            TemporaryOwner = temporaryOwner;
        }

        /// <summary>The queue or topic endpoint this is.</summary>
        internal IEndpoint Target { get; }

        internal bool IsQueue => Target is IQueue;

        internal string Name => Target.Name;

        internal EndpointProperties Properties { get; }

        internal string OwnerName { get; }

        internal SessionImpl TemporaryOwner { get; }

        internal bool Temporary => TemporaryOwner != null;

        internal bool Exclusive => Properties.AccessType == EndpointProperties.EndpointAccessType.Exclusive;

        /// <summary>A queue's topic subscriptions, or the one topic a topic endpoint is bound to.</summary>
        internal List<Subscription> Topics { get; } = new List<Subscription>();

        /// <summary>A topic endpoint's selector, applied when messages are spooled.</summary>
        internal string SelectorText { get; private set; }

        internal LinkedList<Spooled> Messages { get; } = new LinkedList<Spooled>();

        internal Dictionary<long, LinkedListNode<Spooled>> ById { get; } = new Dictionary<long, LinkedListNode<Spooled>>();

        internal List<FlowImpl> Flows { get; } = new List<FlowImpl>();

        internal bool Allows(SessionImpl session, EndpointProperties.EndpointPermission needed)
        {
            return session.ClientName == OwnerName || Properties.Permission >= needed;
        }

        /// <summary>
        /// Whether a message sent to a topic belongs here.
        /// </summary>
        internal bool Wants(MessageImpl message)
        {
            return Topics.Any(t => t.MatchesTopic(message.Destination.Name)) && (selector == null || selector(message));
        }

        /// <summary>
        /// Why the endpoint refuses a message, or null when it takes it.
        /// </summary>
        internal string Refusal(MessageImpl message, long plannedBytes, out int status)
        {
            status = 403;
            if (!Allows(message.Publisher, EndpointProperties.EndpointPermission.ReadOnly))
            {
                return "Permission Not Allowed";
            }
            status = 400;
            if (message.Size > Properties.MaxMsgSize)
            {
                return "Message Size Exceeds Endpoint Limit";
            }
            status = 503;
            return Properties.QuotaMB >= 0 && bytes + plannedBytes + message.Size > Properties.QuotaMB * 1048576L ? "Spool Over Quota" : null;
        }

        internal void Enqueue(MessageImpl message, long id, bool logged)
        {
            if (logged)
            {
                replayLog.Enqueue((message, DateTime.UtcNow));
                if (replayLog.Count > ReplayLogSize)
                {
                    replayLog.Dequeue();
                }
            }
            if (!Expired(message))
            {
                ById[id] = Messages.AddLast(new Spooled(message, id));
                bytes += message.Size;
            }
        }

        internal void Remove(LinkedListNode<Spooled> node)
        {
            Messages.Remove(node);
            ById.Remove(node.Value.Id);
            bytes -= node.Value.Message.Size;
        }

        /// <summary>
        /// Sets a topic endpoint's topic and selector (none: unbound); its messages are dropped.
        /// </summary>
        internal void Bind(string topic, string selectorText, Func<MessageImpl, bool> compiled)
        {
            Messages.Clear();
            ById.Clear();
            bytes = 0;
            Topics.Clear();
            if (topic != null)
            {
                Topics.Add(new Subscription(null, topic, false, 0));
            }
            SelectorText = selectorText;
            selector = compiled;
        }

        /// <summary>
        /// Replaces the available messages with the replay log's from the start location on.
        /// </summary>
        internal void Replay(ReplayStartLocation start, Func<long> nextId)
        {
            List<(MessageImpl Message, DateTime SpooledAt)> log = replayLog.ToList();
            int first = 0;
            if (start.AfterReplicationGroupMessageId != null)
            {
                first = log.FindIndex(e => e.Message.ReplicationGroupMessageId == start.AfterReplicationGroupMessageId) + 1;
                if (first == 0)
                {
                    throw new OperationErrorException(SDKErrorSubCode.ReplayStartNotFound, 400, "Replay Start Message Not Available: " + start.AfterReplicationGroupMessageId);
                }
            }
            foreach (LinkedListNode<Spooled> node in ById.Values.Where(n => n.Value.InFlightTo == null).ToList())
            {
                Remove(node);
            }
            foreach ((MessageImpl message, DateTime spooledAt) in log.Skip(first).Where(e => start.From == null || e.SpooledAt >= start.From))
            {
                Enqueue(message, nextId(), false);
            }
        }

        /// <summary>
        /// Hands available messages, in order, to flows with room: the active flow of an exclusive
        /// endpoint, or the flows of a non-exclusive one in turn. Expired messages are dropped on the
        /// way when the endpoint respects TTL.
        /// </summary>
        internal void Pump()
        {
            for (LinkedListNode<Spooled> node = Messages.First; node != null && Flows.Any(f => f.HasRoom); )
            {
                LinkedListNode<Spooled> next = node.Next;
                if (node.Value.InFlightTo == null)
                {
                    if (Expired(node.Value.Message))
                    {
                        Remove(node);
                    }
                    else
                    {
                        for (int i = 0; i < Flows.Count; i++)
                        {
                            FlowImpl flow = Flows[(turn + i) % Flows.Count];
                            if (flow.Accepts(node.Value))
                            {
                                turn = (turn + i + 1) % Flows.Count;
                                flow.Deliver(node.Value);
                                break;
                            }
                        }
                    }
                }
                node = next;
            }
        }

        private bool Expired(MessageImpl message)
        {
            return Properties.RespectsTTL && message.Expiration > 0 && message.Expiration <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    internal sealed class FlowImpl : IFlow
    {
        private readonly Broker broker;
        private readonly Func<MessageImpl, bool> selector;
        private readonly EventHandler<MessageEventArgs> messageHandler;
        private readonly EventHandler<FlowEventArgs> flowEventHandler;
        private readonly IEndpoint boundTo;

        internal FlowImpl(Broker broker, SessionImpl session, Endpoint endpoint, FlowProperties properties, Func<MessageImpl, bool> selector, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler)
        {
            this.broker = broker;
            Session = session;
            Endpoint = endpoint;
            Properties = properties;
            this.selector = selector;
            this.messageHandler = messageHandler;
            this.flowEventHandler = flowEventHandler;
            boundTo = endpoint.Target;
        }

        IEndpoint IFlow.Endpoint => boundTo;

        internal SessionImpl Session { get; }

        /// <summary>The endpoint while bound; null once unbound.</summary>
        internal Endpoint Endpoint { get; private set; }

        internal FlowProperties Properties { get; }

        internal bool Active { get; set; }

        internal bool Started { get; set; } = true;

        internal int InFlight { get; set; }

        /// <summary>
        /// Bumped when a transacted flow's deliveries are taken back; those made before are stale.
        /// </summary>
        internal int Generation { get; set; }

        /// <summary>The transacted session whose transactions settle this flow's messages, or null.</summary>
        internal TransactedSessionImpl Transaction { get; init; }

        internal bool HasRoom => Started && Active && InFlight < Properties.WindowSize;

        public void Start()
        {
            broker.Resume(this, true);
        }

        public void Stop()
        {
            broker.Resume(this, false);
        }

        public void Ack(long adMessageId)
        {
            Settle(adMessageId, MessageOutcome.Accepted);
        }

        public void Settle(long adMessageId, MessageOutcome outcome)
        {
            broker.Settle(this, adMessageId, outcome);
        }

        public void Dispose()
        {
            broker.CloseFlow(this);
        }

        internal void Unbind()
        {
            Endpoint = null;
        }

        internal bool Accepts(Spooled held)
        {
            return HasRoom && (selector == null || selector(held.Message)) && !(Properties.NoLocal && held.Message.Publisher == Session);
        }

        /// <summary>
        /// Hands the flow a copy of a held message; once the handler returns, a transacted flow
        /// counts it consumed and an auto-acknowledging one accepts it. A transacted flow's copy
        /// is dropped unhandled when its delivery was taken back before the handler's turn.
        /// </summary>
        internal void Deliver(Spooled held)
        {
            held.InFlightTo = this;
            held.DeliveryCount++;
            held.Handed = false;
            InFlight++;
            MessageImpl copy = held.CopyOut();
            long id = held.Id;
            int generation = Generation;
            Action after = Transaction != null ? () => broker.Consumed(this, id, generation)
                : Properties.AckMode == MessageAckMode.AutoAck ? () => broker.Settle(this, id, MessageOutcome.Accepted)
                : null;
            Session.Deliver(copy, messageHandler, after, Transaction != null ? () => broker.HandOver(this, held, generation) : null);
        }

        internal void Raise(FlowEvent flowEvent, int responseCode, string info)
        {
            FlowEventArgs args = new FlowEventArgs(flowEvent, responseCode, info);
            Session.Post(() => flowEventHandler?.Invoke(this, args));
        }

        /// <summary>
        /// Tells the flow whether it receives, when it asked for active flow indication.
        /// </summary>
        internal void RaiseActivity()
        {
            if (Properties.ActiveFlowIndication)
            {
                Raise(Active ? FlowEvent.Active : FlowEvent.Inactive, 200, Active ? "Flow Active" : "Flow Inactive");
            }
        }
    }

    internal sealed class BrowserImpl : IBrowser
    {
        private readonly Broker broker;
        private bool disposed;

        internal BrowserImpl(Broker broker, SessionImpl session, IQueue queue, Func<MessageImpl, bool> selector)
        {
            this.broker = broker;
            Session = session;
            Queue = queue;
            Selector = selector;
        }

        internal SessionImpl Session { get; }

        internal IQueue Queue { get; }

        internal Func<MessageImpl, bool> Selector { get; }

        // Where browsing got to; used under the broker's spool lock.
        internal LinkedListNode<Spooled> Cursor { get; set; }

        internal long LastId { get; set; }

        public IMessage GetNextNoWait()
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            return broker.Browse(this);
        }

        public void Remove(IMessage message)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            broker.RemoveBrowsed(this, message.ADMessageId);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
