// Stand-in for the messaging API's endpoint settings, consumer flows and queue browsing.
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

        /// <summary>
        /// Exclusive: one flow at a time receives, the others stand by. Non-exclusive: the bound
        /// flows receive in turn.
        /// </summary>
        public EndpointAccessType AccessType { get; set; } = EndpointAccessType.Exclusive;

        /// <summary>
        /// What clients other than the owner (the client that provisioned it) may do; each level
        /// includes the ones before it. Below Consume a non-owner's messages sent to the queue by name
        /// are refused too when the level is None.
        /// </summary>
        public EndpointPermission Permission { get; set; } = EndpointPermission.Delete;

        /// <summary>
        /// Spool quota in megabytes (payload bytes); negative for no limit.
        /// </summary>
        public int QuotaMB { get; set; } = -1;

        /// <summary>
        /// Largest payload, in bytes, the endpoint takes.
        /// </summary>
        public int MaxMsgSize { get; set; } = 10_000_000;

        /// <summary>
        /// Whether messages past their <see cref="IMessage.Expiration"/> are discarded rather than
        /// delivered.
        /// </summary>
        public bool RespectsTTL { get; set; }

        /// <summary>
        /// Whether a publisher to a topic is sent a rejection when this endpoint refuses the message
        /// (over quota or too large); messages sent to the queue by name are always rejected then.
        /// </summary>
        public EndpointDiscardBehavior DiscardBehavior { get; set; } = EndpointDiscardBehavior.NotifySenderOn;

        /// <summary>
        /// How many times a message settled Failed is delivered again before it is discarded; 0
        /// redelivers without limit.
        /// </summary>
        public int MaxMsgRedelivery { get; set; }

        internal EndpointProperties Copy()
        {
            return (EndpointProperties)MemberwiseClone();
        }
    }

    /// <summary>
    /// Whether the API acknowledges a flow's messages itself once the handler returns, or the
    /// application settles each one.
    /// </summary>
    public enum MessageAckMode
    {
        AutoAck,
        ClientAck
    }

    /// <summary>
    /// What a flow event reports.
    /// </summary>
    public enum FlowEvent
    {
        /// <summary>The flow is bound to its endpoint.</summary>
        Up,

        /// <summary>The endpoint went away; the flow receives no more messages.</summary>
        Down,

        /// <summary>The flow is the one receiving from its exclusive endpoint.</summary>
        Active,

        /// <summary>Another flow receives from the exclusive endpoint; this one stands by.</summary>
        Inactive
    }

    /// <summary>
    /// Where a replaying flow starts, among the messages the endpoint's replay log still holds (the
    /// last 10,000 spooled to it, consumed or not).
    /// </summary>
    public sealed class ReplayStartLocation
    {
        private ReplayStartLocation(DateTime? from, string afterId)
        {
            From = from;
            AfterReplicationGroupMessageId = afterId;
        }

        internal DateTime? From { get; }

        internal string AfterReplicationGroupMessageId { get; }

        /// <summary>Replays every message the log holds.</summary>
        public static ReplayStartLocation Beginning()
        {
            return new ReplayStartLocation(null, null);
        }

        /// <summary>Replays the messages spooled at or after the time.</summary>
        public static ReplayStartLocation FromDate(DateTime from)
        {
            return new ReplayStartLocation(from.ToUniversalTime(), null);
        }

        /// <summary>Replays the messages spooled after the one with this replication-group message id.</summary>
        public static ReplayStartLocation AfterMessageId(string replicationGroupMessageId)
        {
            return new ReplayStartLocation(null, replicationGroupMessageId);
        }
    }

    /// <summary>
    /// Settings of a consumer flow.
    /// </summary>
    public class FlowProperties
    {
        /// <summary>Who acknowledges the messages.</summary>
        public MessageAckMode AckMode { get; set; } = MessageAckMode.AutoAck;

        /// <summary>Only messages matching this selector are delivered; null or empty for all.</summary>
        public string Selector { get; set; }

        /// <summary>The flow's own session's messages are not delivered to it.</summary>
        public bool NoLocal { get; set; }

        /// <summary>Most messages delivered and not yet settled at once.</summary>
        public int WindowSize { get; set; } = 255;

        /// <summary>Raise <see cref="FlowEvent.Active"/> and <see cref="FlowEvent.Inactive"/> events.</summary>
        public bool ActiveFlowIndication { get; set; }

        /// <summary>Rebind attempts after a lost flow; stored only, flows are never lost in-process.</summary>
        public int MaxReconnectTries { get; set; }

        /// <summary>Wait between rebind attempts; stored only.</summary>
        public int ReconnectRetryIntervalMs { get; set; } = 3000;

        /// <summary>When set, binding replays the endpoint's log from here in place of its messages.</summary>
        public ReplayStartLocation ReplayStart { get; set; }

        /// <summary>The application may settle messages <see cref="MessageOutcome.Failed"/>.</summary>
        public bool RequiredOutcomeFailed { get; set; }

        /// <summary>The application may settle messages <see cref="MessageOutcome.Rejected"/>.</summary>
        public bool RequiredOutcomeRejected { get; set; }
    }

    /// <summary>
    /// A flow event.
    /// </summary>
    public sealed class FlowEventArgs : EventArgs
    {
        internal FlowEventArgs(FlowEvent flowEvent, int responseCode, string info)
        {
            Event = flowEvent;
            ResponseCode = responseCode;
            Info = info;
        }

        /// <summary>What happened.</summary>
        public FlowEvent Event { get; }

        /// <summary>The broker's HTTP-style status.</summary>
        public int ResponseCode { get; }

        /// <summary>Readable detail.</summary>
        public string Info { get; }
    }

    /// <summary>
    /// A consumer of a queue or topic endpoint. Its handlers run on its session's dispatcher thread.
    /// Disposing it unbinds it: its unsettled messages go back to the endpoint to be redelivered, and
    /// a temporary endpoint is deleted.
    /// </summary>
    public interface IFlow : IDisposable
    {
        /// <summary>The endpoint the flow is bound to.</summary>
        IEndpoint Endpoint { get; }

        /// <summary>Resumes delivery.</summary>
        void Start();

        /// <summary>Pauses delivery; messages already handed over are still handled.</summary>
        void Stop();

        /// <summary>Settles a message <see cref="MessageOutcome.Accepted"/>.</summary>
        void Ack(long adMessageId);

        /// <summary>
        /// Settles a delivered message by its <see cref="IMessage.ADMessageId"/>: Accepted and
        /// Rejected remove it from the endpoint, Failed delivers it again (up to the endpoint's max
        /// redelivery). Settling a message this flow does not hold unsettled does nothing.
        /// </summary>
        /// <exception cref="OperationErrorException">Failed or Rejected that the flow properties do not allow.</exception>
        void Settle(long adMessageId, MessageOutcome outcome);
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
