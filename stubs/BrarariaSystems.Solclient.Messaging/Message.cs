// Stand-in for the messaging API's message: headers, payload slots, user properties and trace
// contexts, plus the deep copy the broker makes of every message sent.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BrarariaSystems.Solclient.Messaging.SDT;
using BrarariaSystems.Solclient.Messaging.Trace.Propagation;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// How the broker delivers a message: Direct is fire-and-forget, the others are guaranteed.
    /// </summary>
    public enum MessageDeliveryMode
    {
        Direct,
        NonPersistent,
        Persistent
    }

    /// <summary>
    /// How a consumer settles a guaranteed message.
    /// </summary>
    public enum MessageOutcome
    {
        Accepted,
        Failed,
        Rejected
    }

    /// <summary>
    /// Where a received message comes from: published now, or from a cache (suspect when the cache
    /// cannot vouch that it is current).
    /// </summary>
    public enum MessageCacheStatus
    {
        Live,
        Cached,
        Suspect
    }

    /// <summary>
    /// Class of service of a message.
    /// </summary>
    public enum MessageCos
    {
        Cos1,
        Cos2,
        Cos3
    }

    /// <summary>
    /// A message. Made by <see cref="ContextFactory.CreateMessage"/> or handed over by a session;
    /// dispose it when done. Sending copies it deeply, so the sender may reuse and rewrite it and its
    /// byte arrays at once.
    /// </summary>
    public interface IMessage : IDisposable
    {
        /// <summary>
        /// Where the message is sent.
        /// </summary>
        IDestination Destination { get; set; }

        /// <summary>
        /// Where replies go.
        /// </summary>
        IDestination ReplyTo { get; set; }

        /// <summary>
        /// Direct (the default) or guaranteed.
        /// </summary>
        MessageDeliveryMode DeliveryMode { get; set; }

        /// <summary>
        /// Application message id; "" and null stay apart.
        /// </summary>
        string ApplicationMessageId { get; set; }

        /// <summary>
        /// Application message type.
        /// </summary>
        string ApplicationMessageType { get; set; }

        /// <summary>
        /// Correlation id.
        /// </summary>
        string CorrelationId { get; set; }

        /// <summary>
        /// Sender id.
        /// </summary>
        string SenderId { get; set; }

        /// <summary>
        /// HTTP content type.
        /// </summary>
        string HttpContentType { get; set; }

        /// <summary>
        /// HTTP content encoding.
        /// </summary>
        string HttpContentEncoding { get; set; }

        /// <summary>
        /// Milliseconds since 1970 UTC; -1 when absent.
        /// </summary>
        long SenderTimestamp { get; set; }

        /// <summary>
        /// Sequence number; -1 when absent.
        /// </summary>
        long SequenceNumber { get; set; }

        /// <summary>
        /// When the message expires, milliseconds since 1970 UTC; 0 when never.
        /// </summary>
        long Expiration { get; set; }

        /// <summary>
        /// Priority 0 to 255; -1 when unset.
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// Class of service.
        /// </summary>
        MessageCos Cos { get; set; }

        /// <summary>
        /// Asks the consumer's API to acknowledge this message at once.
        /// </summary>
        bool AckImmediately { get; set; }

        /// <summary>
        /// Whether the message may move to a dead message queue.
        /// </summary>
        bool DMQEligible { get; set; }

        /// <summary>
        /// Opaque application bytes carried beside the payload.
        /// </summary>
        byte[] UserData { get; set; }

        /// <summary>
        /// XML content payload.
        /// </summary>
        byte[] XmlContent { get; set; }

        /// <summary>
        /// Binary attachment payload. Structured data (map, stream, text) lives in this same slot, so
        /// this reads null for a structured message and setting it replaces the structured payload.
        /// </summary>
        byte[] BinaryAttachment { get; set; }

        /// <summary>
        /// How many times the broker has delivered this message; 0 before any delivery.
        /// </summary>
        int DeliveryCount { get; }

        /// <summary>
        /// True when the broker delivered this message before.
        /// </summary>
        bool Redelivered { get; }

        /// <summary>
        /// Replication-group message id given by the broker to guaranteed messages; null otherwise.
        /// </summary>
        string ReplicationGroupMessageId { get; }

        /// <summary>
        /// The broker's id of a guaranteed message, used to acknowledge it; 0 otherwise.
        /// </summary>
        long ADMessageId { get; }

        /// <summary>
        /// True when the broker discarded messages for the receiving session before this one
        /// because the session's backlog was full.
        /// </summary>
        bool DiscardIndication { get; }

        /// <summary>
        /// Consumer ids (as returned by <see cref="ISession.Subscribe(ITopic, string)"/>) of the
        /// receiving session's subscriptions this message matched; empty when it came another way.
        /// </summary>
        IList<long> ConsumerIdList { get; }

        /// <summary>
        /// Time to live in milliseconds, 0 for none. Sending a message that has no
        /// <see cref="Expiration"/> sets the sent copy's expiration to the send time plus this.
        /// </summary>
        long TimeToLive { get; set; }

        /// <summary>
        /// Whether the broker may elide (skip) this message for slow consumers; carried only.
        /// </summary>
        bool ElidingEligible { get; set; }

        /// <summary>
        /// Delivers the message to one of the sessions whose subscriptions match, in turn, instead
        /// of to all of them.
        /// </summary>
        bool DeliverToOne { get; set; }

        /// <summary>
        /// A fresh cursor over the user property map, or null when none was created.
        /// </summary>
        IMapContainer UserPropertyMap { get; }

        /// <summary>
        /// Replaces the user property map with an empty one and returns it for filling.
        /// </summary>
        IMapContainer CreateUserPropertyMap();

        /// <summary>
        /// Live for a message as published; Cached or Suspect for one delivered from a cache.
        /// </summary>
        MessageCacheStatus CacheStatus { get; }

        /// <summary>
        /// The application's key for this message, handed back with the publisher's acknowledgement
        /// or rejection event of a guaranteed send; not sent.
        /// </summary>
        object CorrelationKey { get; set; }

        /// <summary>
        /// Sets every header, payload and property back to that of a new message, for reuse.
        /// </summary>
        void Reset();

        /// <summary>
        /// A readable listing of the headers that are set and the payload sizes, one per line.
        /// </summary>
        string Dump();
    }

    internal sealed class MessageImpl : IMessage
    {
        private static long outstanding;

        private bool counted;
        private int released;
        private SdtData userProperties;

        internal MessageImpl(bool countAsOutstanding)
        {
            counted = countAsOutstanding;
            if (counted)
            {
                Interlocked.Increment(ref outstanding);
            }
        }

        internal static long Outstanding => Interlocked.Read(ref outstanding);

        public IDestination Destination { get; set; }
        public IDestination ReplyTo { get; set; }
        public MessageDeliveryMode DeliveryMode { get; set; }
        public string ApplicationMessageId { get; set; }
        public string ApplicationMessageType { get; set; }
        public string CorrelationId { get; set; }
        public string SenderId { get; set; }
        public string HttpContentType { get; set; }
        public string HttpContentEncoding { get; set; }
        public long SenderTimestamp { get; set; } = -1;
        public long SequenceNumber { get; set; } = -1;
        public long Expiration { get; set; }
        public int Priority { get; set; } = -1;
        public MessageCos Cos { get; set; }
        public bool AckImmediately { get; set; }
        public bool DMQEligible { get; set; }
        public byte[] UserData { get; set; }
        public byte[] XmlContent { get; set; }
        public int DeliveryCount { get; internal set; }
        public bool Redelivered { get; internal set; }
        public string ReplicationGroupMessageId { get; internal set; }
        public long ADMessageId { get; internal set; }
        public bool DiscardIndication { get; internal set; }
        public long TimeToLive { get; set; }
        public bool ElidingEligible { get; set; }
        public bool DeliverToOne { get; set; }
        public object CorrelationKey { get; set; }
        public MessageCacheStatus CacheStatus { get; internal set; }

        public IList<long> ConsumerIdList => ConsumerIds ?? (IList<long>)Array.Empty<long>();

        /// <summary>
        /// Set on the copies the broker hands to a receiver.
        /// </summary>
        internal List<long> ConsumerIds { get; set; }

        /// <summary>
        /// The session that sent this message; set on the broker's copy.
        /// </summary>
        internal SessionImpl Publisher { get; set; }

        /// <summary>
        /// Payload bytes: XML content, attachment (text and structured data by their encoded
        /// size) and user data; what endpoint size limits and quotas count.
        /// </summary>
        internal int Size => (XmlContent?.Length ?? 0) + (UserData?.Length ?? 0) + Payload switch
        {
            byte[] bytes => bytes.Length,
            string text => Encoding.UTF8.GetByteCount(text),
            SdtData data => data.Size,
            _ => 0
        };

        /// <summary>
        /// The attachment slot: null, a byte[] attachment, a string (text) or SdtData (map or stream).
        /// </summary>
        internal object Payload { get; set; }

        internal TraceSlot TransportContext { get; private set; } = new TraceSlot();
        internal TraceSlot CreationContext { get; private set; } = new TraceSlot();
        internal BaggageHolder Baggage { get; private set; } = new BaggageHolder();

        public byte[] BinaryAttachment
        {
            get { return Payload as byte[]; }
            set { Payload = value; }
        }

        public IMapContainer UserPropertyMap => userProperties == null ? null : new MapContainer(userProperties);

        public IMapContainer CreateUserPropertyMap()
        {
            userProperties = new SdtData(true);
            return new MapContainer(userProperties);
        }

        public void Reset()
        {
            Destination = ReplyTo = null;
            DeliveryMode = MessageDeliveryMode.Direct;
            ApplicationMessageId = ApplicationMessageType = CorrelationId = SenderId = HttpContentType = HttpContentEncoding = null;
            SenderTimestamp = SequenceNumber = -1;
            Expiration = TimeToLive = 0;
            Priority = -1;
            Cos = MessageCos.Cos1;
            AckImmediately = DMQEligible = ElidingEligible = DeliverToOne = false;
            UserData = XmlContent = null;
            Payload = null;
            userProperties = null;
            CorrelationKey = null;
            TransportContext = new TraceSlot();
            CreationContext = new TraceSlot();
            Baggage = new BaggageHolder();
        }

        public string Dump()
        {
            StringBuilder text = new StringBuilder();
            void Line(string name, object value)
            {
                if (value != null)
                {
                    text.AppendFormat("{0,-28}{1}\n", name + ":", value);
                }
            }
            string Named(IDestination destination) => destination == null ? null : $"{(destination is IQueue ? "Queue" : "Topic")} '{destination}'";
            Line("Destination", Named(Destination));
            Line("ReplyTo", Named(ReplyTo));
            Line("Delivery Mode", DeliveryMode);
            Line("Application Message Id", ApplicationMessageId);
            Line("Application Message Type", ApplicationMessageType);
            Line("Correlation Id", CorrelationId);
            Line("Sender Id", SenderId);
            Line("HTTP Content Type", HttpContentType);
            Line("HTTP Content Encoding", HttpContentEncoding);
            Line("Sender Timestamp", SenderTimestamp < 0 ? null : SenderTimestamp);
            Line("Sequence Number", SequenceNumber < 0 ? null : SequenceNumber);
            Line("Expiration", Expiration == 0 ? null : Expiration);
            Line("Priority", Priority < 0 ? null : Priority);
            Line("Class Of Service", Cos);
            Line("Message Id", ADMessageId == 0 ? null : ADMessageId);
            Line("Replication Group Message Id", ReplicationGroupMessageId);
            Line("Delivery Count", DeliveryCount == 0 ? null : DeliveryCount);
            Line("Redelivered", Redelivered ? true : null);
            Line("Discard Indication", DiscardIndication ? true : null);
            Line("Ack Immediately", AckImmediately ? true : null);
            Line("DMQ Eligible", DMQEligible ? true : null);
            Line("Consumer Ids", ConsumerIds == null ? null : string.Join(",", ConsumerIds));
            string Context(TraceSlot slot) => slot.TraceId == null ? null : $"trace id {Convert.ToHexStringLower(slot.TraceId)}, span id "
                + $"{Convert.ToHexStringLower(slot.SpanId ?? Array.Empty<byte>())}, sampled {slot.Sampled}{(slot.TraceState == null ? "" : ", state " + slot.TraceState)}";
            Line("Creation Context", Context(CreationContext));
            Line("Transport Context", Context(TransportContext));
            Line("Baggage", Baggage.Baggage);
            Line("User Property Map", userProperties == null ? null : $"{userProperties.Entries.Count} fields");
            Line("User Data", UserData == null ? null : $"len={UserData.Length}");
            Line("XML", XmlContent == null ? null : $"len={XmlContent.Length}");
            Line("Binary Attachment", Payload switch
            {
                byte[] bytes => $"len={bytes.Length}",
                string value => $"text, len={value.Length}",
                SdtData data => $"{(data.IsMap ? "map" : "stream")}, {data.Entries.Count} fields",
                _ => null
            });
            return text.ToString();
        }

        /// <summary>
        /// A copy sharing nothing mutable with this message; its structured data is sealed. Counted
        /// copies are those handed to the application, which must dispose them.
        /// </summary>
        internal MessageImpl Copy(bool countAsOutstanding)
        {
            MessageImpl copy = (MessageImpl)MemberwiseClone();
            copy.UserData = (byte[])UserData?.Clone();
            copy.XmlContent = (byte[])XmlContent?.Clone();
            copy.Payload = Payload switch
            {
                byte[] bytes => bytes.Clone(),
                SdtData data => data.Copy(),
                _ => Payload
            };
            copy.userProperties = userProperties?.Copy();
            copy.TransportContext = TransportContext.Copy();
            copy.CreationContext = CreationContext.Copy();
            copy.Baggage = new BaggageHolder { Baggage = Baggage.Baggage };
            copy.released = 0;
            copy.counted = countAsOutstanding;
            if (countAsOutstanding)
            {
                Interlocked.Increment(ref outstanding);
            }
            return copy;
        }

        public void Dispose()
        {
            if (counted && Interlocked.Exchange(ref released, 1) == 0)
            {
                Interlocked.Decrement(ref outstanding);
            }
        }
    }
}
