/*
 * Round-trips W3C trace context and baggage through messages made by ContextFactory, using
 * BrarariaMessageCarrier's Setter to inject and its Getter to extract. Propagator joins the trace
 * context and baggage propagators in one composite. Extract always starts from a default context,
 * so only what the message carries is read. The tests cover a full inject and extract, trace data
 * set only in the message's creation context and then overlaid by transport data, and a message
 * with nothing usable.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Brararia.Messaging.Trace.Propagation;
using BrarariaSystems.Solclient.Messaging;
using BrarariaSystems.Solclient.Messaging.Trace.Propagation;
using OpenTelemetry;
using OpenTelemetry.Context.Propagation;
using Xunit;

namespace Sdkperf.Tests.Messaging
{
    /// <summary>
    /// The trace library's carrier between OpenTelemetry's W3C propagators (combined as the tool's
    /// TraceUtils combines them) and the messaging API's trace slots.
    /// </summary>
    public class TracePropagationTests
    {
        private static readonly CompositeTextMapPropagator Propagator =
            new(new List<TextMapPropagator> { new TraceContextPropagator(), new BaggagePropagator() });

        private static PropagationContext Extract(IMessage message)
        {
            return Propagator.Extract(default, message, BrarariaMessageCarrier.Getter);
        }

        [Fact]
        public void InjectedContextAndBaggageExtractFromTheMessage()
        {
            // Random ids with the Recorded flag and a two-entry trace state, all of which must
            // come back unchanged.
            ActivityContext context = new(ActivityTraceId.CreateRandom(), ActivitySpanId.CreateRandom(), ActivityTraceFlags.Recorded, "k1=v1,k2=v2");
            Baggage baggage = Baggage.Create(new Dictionary<string, string> { ["user"] = "alice", ["tenant"] = "t1" });
            using IMessage sent = ContextFactory.Instance.CreateMessage();

            Propagator.Inject(new PropagationContext(context, baggage), sent, BrarariaMessageCarrier.Setter);
            PropagationContext extracted = Extract(sent);

            Assert.Equal(context.TraceId, extracted.ActivityContext.TraceId);
            Assert.Equal(context.SpanId, extracted.ActivityContext.SpanId);
            Assert.Equal(ActivityTraceFlags.Recorded, extracted.ActivityContext.TraceFlags);
            Assert.Equal("k1=v1,k2=v2", extracted.ActivityContext.TraceState);
            Assert.Equal("alice", extracted.Baggage.GetBaggage("user"));
            Assert.Equal("t1", extracted.Baggage.GetBaggage("tenant"));
        }

        [Fact]
        public void CreationContextAloneExtractsAndTransportTakesPrecedence()
        {
            using IMessage message = ContextFactory.Instance.CreateMessage();
            ITraceContextSetter creation = message.GetCreationContextSetter();
            // Sixteen bytes for the trace id and eight for the span id, the W3C sizes; read back,
            // they give the hex strings asserted below, and the flags are None because none were
            // set.
            creation.TraceId = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            creation.SpanId = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            creation.TraceState = "c=1";

            ActivityContext fromCreation = Extract(message).ActivityContext;
            Assert.Equal("0102030405060708090a0b0c0d0e0f10", fromCreation.TraceId.ToHexString());
            Assert.Equal("0102030405060708", fromCreation.SpanId.ToHexString());
            Assert.Equal(ActivityTraceFlags.None, fromCreation.TraceFlags);
            Assert.Equal("c=1", fromCreation.TraceState);

            ActivityContext transport = new(ActivityTraceId.CreateRandom(), ActivitySpanId.CreateRandom(), ActivityTraceFlags.Recorded, "t=2");
            // Transport data is injected with default baggage onto the message that already
            // carries a creation context.
            Propagator.Inject(new PropagationContext(transport, default), message, BrarariaMessageCarrier.Setter);
            ActivityContext both = Extract(message).ActivityContext;
            // The transport trace id wins, while the trace state lists the transport entry first
            // and the creation entry after it.
            Assert.Equal(transport.TraceId, both.TraceId);
            Assert.Equal("t=2,c=1", both.TraceState);
        }

        [Fact]
        public void EmptyMessageGivesNoContextAndStateWithoutParentIsDropped()
        {
            using IMessage message = ContextFactory.Instance.CreateMessage();

            // The API refuses a trace state before a trace id; the carrier logs that and goes on.
            BrarariaMessageCarrier.Setter(message, "tracestate", "a=1");
            PropagationContext extracted = Extract(message);

            // The refused state leaves no trace id, so extraction yields a default context and
            // empty baggage.
            Assert.Equal(default, extracted.ActivityContext);
            Assert.Equal(0, extracted.Baggage.Count);
        }
    }
}
