// Stand-in for the messaging API's transacted sessions: guaranteed sends held until commit, and
// messages consumed on transacted flows settled on commit or returned to their endpoint on rollback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Settings of a transacted session.
    /// </summary>
    public class TransactedSessionProperties
    {
        /// <summary>
        /// The broker closes the transacted session, rolling back its open transaction, when no
        /// send, commit, rollback or flow creation happened on it for this long; 0 never.
        /// </summary>
        public int IdleTimeoutMs { get; set; }
    }

    /// <summary>
    /// A transaction scope on a session. Sends are held until <see cref="Commit"/>; messages its flows
    /// consumed are settled on commit and delivered again (redelivered) after <see cref="Rollback"/>.
    /// Disposing it rolls back the open transaction and closes its flows.
    /// </summary>
    public interface ITransactedSession : IDisposable
    {
        /// <summary>
        /// Holds a copy of the message (as <see cref="ISession.Send"/> copies it) until commit; no
        /// acknowledgement events are raised, the commit answers for the messages.
        /// </summary>
        /// <exception cref="OperationErrorException">TransactionClosed, ParamNullIllegal, SessionNotConnected.</exception>
        void Send(IMessage message);

        /// <summary>
        /// A flow whose messages belong to this session's transactions: a message counts as consumed
        /// once its handler returns, and is settled by the next commit.
        /// </summary>
        IFlow CreateFlow(FlowProperties properties, IEndpoint endpoint, ITopic topic, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler);

        /// <summary>
        /// Spools every held message (all or none) and settles the consumed ones.
        /// </summary>
        /// <exception cref="OperationErrorException">CommitFailed when an endpoint refused a message (the transaction was rolled back instead); TransactionClosed.</exception>
        void Commit();

        /// <summary>
        /// Drops the held messages and returns the consumed ones to their endpoints.
        /// </summary>
        /// <exception cref="OperationErrorException">TransactionClosed.</exception>
        void Rollback();
    }

    internal sealed class TransactedSessionImpl : ITransactedSession
    {
        private readonly Broker broker;
        private readonly TransactedSessionProperties properties;
        private long lastActivity = Environment.TickCount64;

        internal TransactedSessionImpl(Broker broker, SessionImpl session, TransactedSessionProperties properties)
        {
            this.broker = broker;
            Session = session;
            this.properties = properties ?? new TransactedSessionProperties();
        }

        internal SessionImpl Session { get; }

        // The state below is used under the broker's spool lock only.
        internal List<MessageImpl> Sends { get; } = new List<MessageImpl>();

        // The endpoint is kept as well: a consumed message stays with the transaction when its flow closes.
        internal HashSet<(Endpoint Endpoint, FlowImpl Flow, long Id)> Consumed { get; } = new HashSet<(Endpoint, FlowImpl, long)>();

        internal bool Closed { get; set; }

        public void Send(IMessage message)
        {
            Session.ThrowIfDown();
            MessageImpl prepared = Session.Prepare(message);
            broker.TransactedSend(this, prepared);
            Session.CountSent();
        }

        public IFlow CreateFlow(FlowProperties properties, IEndpoint endpoint, ITopic topic, EventHandler<MessageEventArgs> messageHandler, EventHandler<FlowEventArgs> flowEventHandler)
        {
            return broker.CreateFlow(Session, properties, endpoint, topic, messageHandler, flowEventHandler, this);
        }

        public void Commit()
        {
            broker.EndTransaction(this, true);
        }

        public void Rollback()
        {
            broker.EndTransaction(this, false);
        }

        public void Dispose()
        {
            broker.CloseTransaction(this);
        }

        /// <summary>
        /// Records activity, after closing the session when it was idle too long; throws when closed.
        /// Call under the spool lock.
        /// </summary>
        internal void Use()
        {
            if (!Closed && properties.IdleTimeoutMs > 0 && Environment.TickCount64 - lastActivity > properties.IdleTimeoutMs)
            {
                broker.CloseTransaction(this);
            }
            if (Closed)
            {
                throw new OperationErrorException(SDKErrorSubCode.TransactionClosed, 0, "the transacted session is closed");
            }
            lastActivity = Environment.TickCount64;
        }
    }

    internal sealed partial class Broker
    {
        private readonly List<TransactedSessionImpl> transactions = new List<TransactedSessionImpl>();

        internal TransactedSessionImpl CreateTransaction(SessionImpl session, TransactedSessionProperties properties)
        {
            session.ThrowIfDown();
            lock (spool)
            {
                TransactedSessionImpl transaction = new TransactedSessionImpl(this, session, properties);
                transactions.Add(transaction);
                return transaction;
            }
        }

        internal void TransactedSend(TransactedSessionImpl transaction, MessageImpl message)
        {
            lock (spool)
            {
                transaction.Use();
                transaction.Sends.Add(message);
            }
        }

        /// <summary>
        /// A transacted flow's message is about to reach its handler: false when a rollback or a
        /// close took it back since it was delivered.
        /// </summary>
        internal bool HandOver(FlowImpl flow, Spooled held, int generation)
        {
            lock (spool)
            {
                if (flow.Generation != generation)
                {
                    return false;
                }
                held.Handed = true;
                return true;
            }
        }

        /// <summary>
        /// A transacted flow's handler returned: the message stays held for the transaction but no
        /// longer takes room in the flow's window.
        /// </summary>
        internal void Consumed(FlowImpl flow, long adMessageId, int generation)
        {
            lock (spool)
            {
                if (flow.Endpoint != null && flow.Generation == generation && flow.Endpoint.ById.TryGetValue(adMessageId, out LinkedListNode<Spooled> node) && node.Value.InFlightTo == flow)
                {
                    flow.InFlight--;
                    flow.Transaction.Consumed.Add((flow.Endpoint, flow, adMessageId));
                    flow.Endpoint.Pump();
                }
            }
        }

        internal void EndTransaction(TransactedSessionImpl transaction, bool commit)
        {
            MessageImpl[] published;
            lock (spool)
            {
                transaction.Use();
                string info = "OK";
                int status = commit ? SpoolLocked(transaction.Sends, out info) : 200;
                SettleConsumed(transaction, commit && status == 200);
                published = commit && status == 200 ? transaction.Sends.ToArray() : Array.Empty<MessageImpl>();
                transaction.Sends.Clear();
                if (status != 200)
                {
                    throw new OperationErrorException(SDKErrorSubCode.CommitFailed, status, "Commit Failed, Rolled Back: " + info);
                }
            }
            foreach (MessageImpl message in published.Where(m => m.Destination is ITopic))
            {
                RouteToSubscribers(message);
            }
        }

        /// <summary>
        /// Rolls back and closes a transacted session and its flows.
        /// </summary>
        internal void CloseTransaction(TransactedSessionImpl transaction)
        {
            lock (spool)
            {
                if (transaction.Closed)
                {
                    return;
                }
                transaction.Closed = true;
                transaction.Sends.Clear();
                // Closing the flows first keeps the rolled-back messages from being handed to the
                // same flows again.
                foreach (FlowImpl flow in BoundFlows(f => f.Transaction == transaction))
                {
                    CloseFlow(flow);
                }
                SettleConsumed(transaction, false);
                transactions.Remove(transaction);
            }
        }

        /// <summary>
        /// Removes the messages the transaction consumed (accepted) or makes them available again;
        /// a rollback also restarts its bound flows from the first rolled-back message.
        /// </summary>
        private void SettleConsumed(TransactedSessionImpl transaction, bool accept)
        {
            List<FlowImpl> restarted = accept ? new List<FlowImpl>() : BoundFlows(f => f.Transaction == transaction);
            foreach (FlowImpl flow in restarted)
            {
                Recall(flow, flow.Endpoint);
            }
            foreach ((Endpoint endpoint, FlowImpl flow, long id) in transaction.Consumed)
            {
                // A message deleted with its endpoint meanwhile is gone already; the commit still accepts it.
                if (endpoint.ById.TryGetValue(id, out LinkedListNode<Spooled> node) && node.Value.InFlightTo == flow)
                {
                    node.Value.InFlightTo = null;
                    if (accept)
                    {
                        endpoint.Remove(node);
                    }
                }
                if (accept)
                {
                    Interlocked.Increment(ref flow.Session.RxStats[(int)SessionRxStat.SettledAccepted]);
                }
            }
            foreach (Endpoint endpoint in transaction.Consumed.Select(c => c.Endpoint).Concat(restarted.Select(f => f.Endpoint)).Distinct().ToList())
            {
                endpoint.Pump();
            }
            transaction.Consumed.Clear();
        }

        /// <summary>
        /// Takes back what a transacted flow holds and has not consumed (its consumed messages
        /// belong to the transaction). Deliveries still queued for its handler go stale, and those
        /// the handler never got do not count as deliveries.
        /// </summary>
        private void Recall(FlowImpl flow, Endpoint endpoint)
        {
            flow.Generation++;
            flow.InFlight = 0;
            foreach (Spooled held in endpoint.Messages.Where(m => m.InFlightTo == flow && !flow.Transaction.Consumed.Contains((endpoint, flow, m.Id))))
            {
                held.InFlightTo = null;
                if (!held.Handed)
                {
                    held.DeliveryCount--;
                }
            }
        }
    }
}
