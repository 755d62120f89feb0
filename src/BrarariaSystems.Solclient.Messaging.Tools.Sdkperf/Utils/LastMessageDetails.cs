/*
 * Holds a snapshot of one message's header fields, trace-context values and payload as a mutable
 * bag of properties, each backed by its own private field. Every field starts as null, so a field
 * that was never assigned reads back as null rather than a default such as 0 or false. Clear
 * resets the snapshot to that state so the same instance can be filled again, ToString renders
 * every property as one aligned line, and Clone copies all properties into a new instance. Clear,
 * ToString and Clone each name the fields one by one, so a new field must be added to all three as
 * well as given a property.
 */
using System;
using System.Text;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Implements ICloneable through Clone below, which returns a separate LastMessageDetails whose
    /// reference-typed values are still shared with this one.
    /// </summary>
    public class LastMessageDetails : ICloneable
    {
        /// <summary>
        /// Both destinations are stored as the interface references handed to the setters; nothing
        /// here copies or validates them, so either can be null at any time.
        /// </summary>
        private IDestination m_destination = null;
        private IDestination m_replyToDestination = null;
        private String m_httpContentType = null;
        private String m_httpContentEncoding = null;
        private String m_correlationId = null;
        private String m_customPropertyList = null;
        /// <summary>
        /// Nullable value types let null mean that no expiration, priority, timestamp or count was
        /// recorded, which a plain long or int could not tell apart from 0.
        /// </summary>
        private long? m_expiration = null;
        private Int32? m_priority = null;
        private String m_appMessageId = null;
        private String m_appMessageType = null;
        private long? m_senderTimestamp = null;
        /// <summary>
        /// Class of service and delivery mode are held as text, so whatever string the caller
        /// assigns is exactly what ToString prints; no mapping to enum values happens here.
        /// </summary>
        private String m_cos = null;
        private String m_deliveryMode = null;
        private Int32? m_deliveryCount = null;
        /// <summary>
        /// Tri-state flag: null when unset, otherwise the true or false that was assigned; the
        /// other bool? fields below follow the same rule.
        /// </summary>
        private bool? m_redelivered = null;
        private String m_replicationGroupMsgId = null;
        private String m_messageId = null;
        /// <summary>
        /// Holds the array reference as given, without copying, so later writes into the caller's
        /// array are visible here and in any clone.
        /// </summary>
        private byte[] m_payload = null;
        private bool? m_isAckImmediately = null;
        private bool? m_isDmqEligible = null;
        /// <summary>
        /// The creation and transport trace contexts are each split into trace id, span id, sampled
        /// flag and trace state, so every part can be set or left null on its own.
        /// </summary>
        private String m_creationContextTraceId = null;
        private String m_creationContextSpanId = null;
        private bool? m_creationContextSampled = null;
        private String m_creationContextTraceState = null;
        private String m_transportContextTraceId = null;
        private String m_transportContextSpanId = null;
        private bool? m_transportContextSampled = null;
        private String m_transportContextTraceState = null;
        /// <summary>
        /// Baggage is kept as one string; no parsing or format check happens in this class.
        /// </summary>
        private String m_baggage = null;
        /// <summary>
        /// Kept apart from Payload: this size can be set while Payload is null, and the two are
        /// never checked against each other.
        /// </summary>
        private Int32? m_binaryPayloadSize = null;
        /// <summary>
        /// Leaves every field at its null initializer; callers fill the properties one at a time.
        /// </summary>
        public LastMessageDetails() { }
        public IDestination Destination
        {
            get { return m_destination; }
            set { m_destination = value; }
        }
        public IDestination ReplyToDestination
        {
            get { return m_replyToDestination; }
            set { m_replyToDestination = value; }
        }
        public String HttpContentType
        {
            get { return m_httpContentType; }
            set { m_httpContentType = value; }
        }
        public String HttpContentEncoding
        {
            get { return m_httpContentEncoding; }
            set { m_httpContentEncoding = value; }
        }
        public String CorrelationId
        {
            get { return m_correlationId; }
            set { m_correlationId = value; }
        }
        public String CustomPropertyList
        {
            get { return m_customPropertyList; }
            set { m_customPropertyList = value; }
        }
        public long? Expiration
        {
            get { return m_expiration; }
            set { m_expiration = value; }
        }
        public Int32? Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }
        public String AppMessageId
        {
            get { return m_appMessageId; }
            set { m_appMessageId = value; }
        }
        public String AppMessageType
        {
            get { return m_appMessageType; }
            set { m_appMessageType = value; }
        }
        public long? SenderTimestamp
        {
            get { return m_senderTimestamp; }
            set { m_senderTimestamp = value; }
        }
        public String Cos
        {
            get { return m_cos; }
            set { m_cos = value; }
        }
        public String DeliveryMode
        {
            get { return m_deliveryMode; }
            set { m_deliveryMode = value; }
        }
        public Int32? DeliveryCount
        {
            get { return m_deliveryCount; }
            set { m_deliveryCount = value; }
        }
        public bool? Redelivered
        {
            get { return m_redelivered; }
            set { m_redelivered = value; }
        }
        public String ReplicationGroupMsgId
        {
            get { return m_replicationGroupMsgId; }
            set { m_replicationGroupMsgId = value; }
        }
        public String MessageId
        {
            get { return m_messageId; }
            set { m_messageId = value; }
        }
        /// <summary>
        /// The getter returns the stored array itself, so a caller that changes its bytes changes
        /// this snapshot and every clone that shares it.
        /// </summary>
        public byte[] Payload
        {
            get { return m_payload; }
            set { m_payload = value; }
        }
        public bool? AckImmediately
        {
            get { return m_isAckImmediately; }
            set { m_isAckImmediately = value; }
        }
        public bool? DmqEligible
        {
            get { return m_isDmqEligible; }
            set { m_isDmqEligible = value; }
        }
        public String CreationContextTraceId
        {
            get { return m_creationContextTraceId; }
            set { m_creationContextTraceId = value; }
        }
        public String CreationContextSpanId
        {
            get { return m_creationContextSpanId; }
            set { m_creationContextSpanId = value; }
        }
        public bool? CreationContextSampled
        {
            get { return m_creationContextSampled; }
            set { m_creationContextSampled = value; }
        }
        public String CreationContextTraceState
        {
            get { return m_creationContextTraceState; }
            set { m_creationContextTraceState = value; }
        }
        public String TransportContextTraceId
        {
            get { return m_transportContextTraceId; }
            set { m_transportContextTraceId = value; }
        }
        public String TransportContextSpanId
        {
            get { return m_transportContextSpanId; }
            set { m_transportContextSpanId = value; }
        }
        public bool? TransportContextSampled
        {
            get { return m_transportContextSampled; }
            set { m_transportContextSampled = value; }
        }
        public String TransportContextTraceState
        {
            get { return m_transportContextTraceState; }
            set { m_transportContextTraceState = value; }
        }
        public String Baggage
        {
            get { return m_baggage; }
            set { m_baggage = value; }
        }
        public Int32? BinaryPayloadSize
        {
            get { return m_binaryPayloadSize; }
            set { m_binaryPayloadSize = value; }
        }
        /// <summary>
        /// Sets every field back to null, the same state as a new instance; it only drops
        /// references, so arrays and destinations handed out earlier stay intact for whoever still
        /// holds them.
        /// </summary>
        public void Clear()
        {
            m_destination = null;
            m_replyToDestination = null;
            m_httpContentType = null;
            m_httpContentEncoding = null;
            m_correlationId = null;
            m_customPropertyList = null;
            m_expiration = null;
            m_priority = null;
            m_appMessageId = null;
            m_appMessageType = null;
            m_senderTimestamp = null;
            m_cos = null;
            m_deliveryMode = null;
            m_deliveryCount = null;
            m_redelivered = null;
            m_replicationGroupMsgId = null;
            m_messageId = null;
            m_payload = null;
            m_isAckImmediately = null;
            m_isDmqEligible = null;
            m_creationContextTraceId = null;
            m_creationContextSpanId = null;
            m_creationContextSampled = null;
            m_creationContextTraceState = null;
            m_transportContextTraceId = null;
            m_transportContextSpanId = null;
            m_transportContextSampled = null;
            m_transportContextTraceState = null;
            m_baggage = null;
            m_binaryPayloadSize = null;
        }
        /// <summary>
        /// Builds a multi-line dump: a header line, then one "Name : value" line per property in
        /// field order, each ended with a newline character rather than Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // This text has no placeholder, so AppendFormat copies it unchanged; a brace added to
            // it would have to be doubled.
            sb.AppendFormat("LastMessageDetails:\n");
            // Labels are padded to a common width so the colons line up, and a null argument
            // formats as an empty string: Priority set to 4 prints the label, colon and 4, while
            // Priority left null prints the label and colon alone.
            sb.AppendFormat("Destination                 : {0}\n", Destination);
            sb.AppendFormat("ReplyToDestination          : {0}\n", ReplyToDestination);
            sb.AppendFormat("HttpContentType             : {0}\n", HttpContentType);
            sb.AppendFormat("HttpContentEncoding         : {0}\n", HttpContentEncoding);
            sb.AppendFormat("CorrelationId               : {0}\n", CorrelationId);
            sb.AppendFormat("CustomPropertyList          : {0}\n", CustomPropertyList);
            sb.AppendFormat("Expiration                  : {0}\n", Expiration);
            sb.AppendFormat("Priority                    : {0}\n", Priority);
            sb.AppendFormat("AppMessageId                : {0}\n", AppMessageId);
            sb.AppendFormat("AppMessageType              : {0}\n", AppMessageType);
            sb.AppendFormat("SenderTimestamp             : {0}\n", SenderTimestamp);
            sb.AppendFormat("Cos                         : {0}\n", Cos);
            sb.AppendFormat("DeliveryMode                : {0}\n", DeliveryMode);
            sb.AppendFormat("DeliveryCount               : {0}\n", DeliveryCount);
            sb.AppendFormat("Redelivered                 : {0}\n", Redelivered);
            sb.AppendFormat("ReplicationGroupMsgId       : {0}\n", ReplicationGroupMsgId);
            sb.AppendFormat("MessageId                   : {0}\n", MessageId);
            sb.AppendFormat("Payload                     : {0}\n", Payload);
            sb.AppendFormat("AckImmediately              : {0}\n", AckImmediately);
            sb.AppendFormat("DmqEligible                 : {0}\n", DmqEligible);
            sb.AppendFormat("CreationContextTraceId      : {0}\n", CreationContextTraceId);
            sb.AppendFormat("CreationContextSpanId       : {0}\n", CreationContextSpanId);
            sb.AppendFormat("CreationContextSampled      : {0}\n", CreationContextSampled);
            sb.AppendFormat("CreationContextTraceState   : {0}\n", CreationContextTraceState);
            sb.AppendFormat("TransportContextTraceId     : {0}\n", TransportContextTraceId);
            sb.AppendFormat("TransportContextSpanId      : {0}\n", TransportContextSpanId);
            sb.AppendFormat("TransportContextSampled     : {0}\n", TransportContextSampled);
            sb.AppendFormat("TransportContextTraceState  : {0}\n", TransportContextTraceState);
            sb.AppendFormat("Baggage                     : {0}\n", Baggage);
            sb.AppendFormat("BinaryPayloadSize           : {0}\n", BinaryPayloadSize);
            // One string is built per call; nothing is cached, so later property changes show up
            // on the next call.
            return sb.ToString();
        }
        /// <summary>
        /// Returns a shallow copy made through the public setters: strings and nullable values end
        /// up equal, while Destination, ReplyToDestination and Payload refer to the same objects as
        /// in the original. Clearing the original afterwards leaves the copy untouched, because
        /// Clear only replaces this instance's fields.
        /// </summary>
        public object Clone()
        {
            return new LastMessageDetails
            {
                Destination = Destination,
                ReplyToDestination = ReplyToDestination,
                HttpContentType = HttpContentType,
                HttpContentEncoding = HttpContentEncoding,
                CorrelationId = CorrelationId,
                CustomPropertyList = CustomPropertyList,
                Expiration = Expiration,
                Priority = Priority,
                AppMessageId = AppMessageId,
                AppMessageType = AppMessageType,
                SenderTimestamp = SenderTimestamp,
                Cos = Cos,
                DeliveryMode = DeliveryMode,
                DeliveryCount = DeliveryCount,
                Redelivered = Redelivered,
                ReplicationGroupMsgId = ReplicationGroupMsgId,
                MessageId = MessageId,
                Payload = Payload,
                AckImmediately = AckImmediately,
                DmqEligible = DmqEligible,
                CreationContextTraceId = CreationContextTraceId,
                CreationContextSpanId = CreationContextSpanId,
                CreationContextSampled = CreationContextSampled,
                CreationContextTraceState = CreationContextTraceState,
                TransportContextTraceId = TransportContextTraceId,
                TransportContextSpanId = TransportContextSpanId,
                TransportContextSampled = TransportContextSampled,
                TransportContextTraceState = TransportContextTraceState,
                Baggage = Baggage,
                BinaryPayloadSize = BinaryPayloadSize
            };
        }
    }
}
