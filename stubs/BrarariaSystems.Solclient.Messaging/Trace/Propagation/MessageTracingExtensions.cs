// Stand-in for the messaging API's trace-context slots on a message: a creation context (set by the
// publisher that made the message), a transport context (set for the current hop) and baggage.
namespace BrarariaSystems.Solclient.Messaging.Trace.Propagation
{
    /// <summary>
    /// A W3C trace context read from a message.
    /// </summary>
    public interface ITraceContext
    {
        /// <summary>16-byte trace id.</summary>
        byte[] TraceId { get; }

        /// <summary>8-byte span id.</summary>
        byte[] SpanId { get; }

        /// <summary>The sampled flag.</summary>
        bool Sampled { get; }

        /// <summary>The W3C tracestate list, or null.</summary>
        string TraceState { get; }
    }

    /// <summary>
    /// Writes one of a message's trace contexts.
    /// </summary>
    public interface ITraceContextSetter
    {
        /// <summary>16-byte trace id.</summary>
        byte[] TraceId { set; }

        /// <summary>8-byte span id.</summary>
        byte[] SpanId { set; }

        /// <summary>The sampled flag.</summary>
        bool Sampled { set; }

        /// <summary>
        /// The W3C tracestate list; throws <see cref="OperationErrorException"/> when no trace id is
        /// set yet, since a state belongs to a trace.
        /// </summary>
        string TraceState { set; }
    }

    /// <summary>
    /// A message's W3C baggage header.
    /// </summary>
    public interface IBaggage
    {
        /// <summary>The baggage list, or null when empty.</summary>
        string Baggage { get; set; }
    }

    /// <summary>
    /// Trace-context access on messages. All slots are copied when a message is sent.
    /// </summary>
    public static class MessageTracingExtensions
    {
        /// <summary>
        /// The transport context, or null when it has no trace id.
        /// </summary>
        public static ITraceContext GetTransportContext(this IMessage message)
        {
            return ((MessageImpl)message).TransportContext.IfSet();
        }

        /// <summary>
        /// The creation context, or null when it has no trace id.
        /// </summary>
        public static ITraceContext GetCreationContext(this IMessage message)
        {
            return ((MessageImpl)message).CreationContext.IfSet();
        }

        /// <summary>
        /// Writes the transport context.
        /// </summary>
        public static ITraceContextSetter GetContextSetter(this IMessage message)
        {
            return ((MessageImpl)message).TransportContext;
        }

        /// <summary>
        /// Writes the creation context.
        /// </summary>
        public static ITraceContextSetter GetCreationContextSetter(this IMessage message)
        {
            return ((MessageImpl)message).CreationContext;
        }

        /// <summary>
        /// The message's baggage holder; never null.
        /// </summary>
        public static IBaggage GetBaggage(this IMessage message)
        {
            return ((MessageImpl)message).Baggage;
        }
    }

    internal sealed class TraceSlot : ITraceContext, ITraceContextSetter
    {
        private string traceState;

        public byte[] TraceId { get; set; }

        public byte[] SpanId { get; set; }

        public bool Sampled { get; set; }

        public string TraceState
        {
            get
            {
                return traceState;
            }
            set
            {
                if (TraceId == null)
                {
                    throw new OperationErrorException(SDKErrorSubCode.ParamConflict, 0, "trace state set before a trace id");
                }
                traceState = value;
            }
        }

        internal TraceSlot IfSet()
        {
            return TraceId == null ? null : this;
        }

        internal TraceSlot Copy()
        {
            TraceSlot copy = (TraceSlot)MemberwiseClone();
            copy.TraceId = (byte[])TraceId?.Clone();
            copy.SpanId = (byte[])SpanId?.Clone();
            return copy;
        }
    }

    internal sealed class BaggageHolder : IBaggage
    {
        public string Baggage { get; set; }
    }
}
