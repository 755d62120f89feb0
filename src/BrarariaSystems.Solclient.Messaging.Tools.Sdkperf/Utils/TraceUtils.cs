using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using OpenTelemetry;
using OpenTelemetry.Context.Propagation;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Brararia.Messaging.Trace.Propagation;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Process-wide tracing setup plus inject and extract of W3C trace context and baggage on
    /// messages.
    /// </summary>
    internal class TraceUtils
    {
        private static readonly object syncLock = new object();
        private static bool isInit = false;
        private const int ExitFlushTimeoutMs = 2000;
        /// <summary>
        /// W3C trace context and baggage are combined so that one Inject or Extract call carries
        /// both.
        /// </summary>
        private static readonly List<TextMapPropagator> propagators = new(){new TraceContextPropagator(), new BaggagePropagator()};
        private static readonly CompositeTextMapPropagator traceContextPropagator = new(propagators);

        /// <summary>
        /// Reports whether InitTracing has completed at least once.
        /// </summary>
        public static bool IsInit()
        {
            return TraceUtils.isInit;
        }
        /// <summary>
        /// The isInit check and set are not under syncLock, so two threads calling this at the same
        /// time could both build a provider.
        /// </summary>
        public static void InitTracing(string traceExporterConnectionString, int batchSize, int queueSize, int scheduleDelay)
        {
            if (isInit)
            {
                return;
            }
            var tracerProviderBuilder = Sdk.CreateTracerProviderBuilder()
                .AddSource("sdkperf_cs")
                .SetResourceBuilder(
                    ResourceBuilder.CreateDefault()
                        .AddService(serviceName: "sdkperf_cs")
                );
            // Only add OpenTelemetry Exporter if an endpoint to otlp collector is provided
            if (traceExporterConnectionString != null && traceExporterConnectionString.Length > 0)
            {
                tracerProviderBuilder.AddOtlpExporter(
                    opt=> {
                        opt.Endpoint=new Uri(traceExporterConnectionString);
                        opt.BatchExportProcessorOptions = new BatchExportProcessorOptions<Activity>
                        {
                            ScheduledDelayMilliseconds = scheduleDelay,
                            MaxExportBatchSize = batchSize,
                            MaxQueueSize = queueSize
                        };
                    });
            }
            TracerProvider tracerProvider = tracerProviderBuilder.Build();
            // The exporter sends in batches, so the spans of the last one would be lost at exit;
            // the wait is bounded so that an unreachable collector does not hold the exit.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => tracerProvider.Shutdown(ExitFlushTimeoutMs);

            // Forces W3C ids so span and trace ids match the traceparent format the propagator
            // writes.
            Activity.DefaultIdFormat = ActivityIdFormat.W3C;
			Activity.ForceDefaultIdFormat = true;
            // Samples every activity from every source, so spans are recorded even when no
            // exporter is configured.
            ActivitySource.AddActivityListener(new ActivityListener
            {
                // Boilerplate to always create an Activity regarless of if there's a listener attached
                ShouldListenTo = (_) => true,
                Sample = delegate (ref ActivityCreationOptions<ActivityContext> options)
                {
                    return ActivitySamplingResult.AllData;
                }
                
            });

            isInit = true;
        }
        //Inject TraceContext into message userProperties or header
        public static void InjectContext(ActivityContext contextToInject, IMessage msg, string baggageStr)
        {
            // Held because Baggage.Current is read and changed around the inject call.
            lock (syncLock)
            {
                // Expects "k1=v1,k2=v2"; an entry without '=' is skipped, and a value may itself
                // contain '='.
                if (baggageStr != null && baggageStr.Length > 0)
                {
                    // split comma separated list of key value pairs
                    string[] list = baggageStr.Split(',');
                    Baggage currentBaggage = Baggage.Current;
                    for (int i = 0; i < list.Length; i++)
                    {
                        string[] baggageKeyValue = list[i].Split('=', 2);
                        if (baggageKeyValue.Length == 2)
                        {
                            currentBaggage = Baggage.SetBaggage(baggageKeyValue[0], baggageKeyValue[1], currentBaggage);
                        }
                    }
                    // Written back to the ambient Baggage.Current, so the keys persist and are
                    // added to every later injection in the same async context.
                    Baggage.Current = currentBaggage;
                }

                //Inject trace context and baggage into msg
                traceContextPropagator.Inject(
                    new PropagationContext(
                        contextToInject,
                        Baggage.Current),
                    msg,
                    BrarariaMessageCarrier.Setter);
            }
        }
        //Extract TraceContext from message header or userProperties
        public static PropagationContext ExtractContext(IMessage msg)
        {
            PropagationContext propagationContext;
            lock (syncLock)
            {
                //Extract TraceContext from message
                propagationContext = traceContextPropagator.Extract(default, msg, BrarariaMessageCarrier.Getter);
            }
            return propagationContext;
        }
        /// <summary>
        /// Two lowercase hex digits per byte, e.g. {0x0a, 0xff} gives "0aff"; an empty array gives
        /// an empty string.
        /// </summary>
        public static string ConvertByteArrayToHexString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(16);
            for(int i = 0; i < bytes.Length; i++)
            {
                hex.Append(string.Format("{0:x2}", bytes[i]));
            }
            return hex.ToString();
        }
    }
}
