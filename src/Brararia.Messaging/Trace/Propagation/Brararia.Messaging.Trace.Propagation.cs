using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using Brararia.Messaging.Common.Utilities;
using BrarariaSystems.Solclient.Messaging;
using BrarariaSystems.Solclient.Messaging.Trace.Propagation;

namespace Brararia.Messaging.Trace.Propagation
{

    /// <summary>
    /// <see cref="T:BrarariaMessageCarrier.Setter" /> and <see cref="T:BrarariaMessageCarrier.Getter" /> implementation to help propagating Graph anmd Baggage data.
    /// </summary>
    public static class BrarariaMessageCarrier
    {
        /// <summary>
        /// Logging is enabled only when NLog.config exists; a relative path resolves against the
        /// process's current directory, not the assembly folder. Otherwise _logger stays null, so
        /// every log call below uses ?. and does nothing.
        /// </summary>
        static BrarariaMessageCarrier()
        {
            ISolLogger logger = null;
            if (File.Exists("NLog.config"))
            {
                logger = new SolLogger(Path.GetFullPath("NLog.config"));
            }

            // _logger must be assigned before the parser is built, because the parser keeps the
            // logger reference it receives here.
            _logger = logger;

            parser = new TraceContextParser(_logger);
        }

        /// <summary>
        /// Sets <c>context</c> and <c>baggage</c> to the message if set operation was invoked by OTEL propagation methods. 
        /// </summary>
        /// <param name="message">A valid received or created message.</param>
        /// <param name="key">Predefined keys from the systems to be <c>get</c> or <c>set</c>.</param>
        /// <param name="value">Value relevant to the key queried.</param>
        public static readonly Action<IMessage, string, string> Setter = InternalSetter;

        /// <summary>
        /// Used as a call back method to receive value of context and baggage from the message.
        /// </summary>
        /// <param name="message">A valid received or created message with context.</param>
        /// <param name="key">Predefined keys from the systems to be <c>get</c> or <c>set</c>.</param>
        /// <returns><c>Strings</c> retrieved from the Message.</returns>
        public static readonly Func<IMessage, string, IEnumerable<string>> Getter = InternalGetter;

        /// <summary>
        /// Internal method that implements the Getter functionality <see cref="Getter"/>
        /// </summary>
        /// <param name="message">A valid message from the queue.</param>
        /// <param name="key">Predefined keys used by the system.</param>
        private static IEnumerable<string> InternalGetter(IMessage message, string key)
        {
            // check whether message or key is null or empty.
             if (message is null || string.IsNullOrEmpty(key))
            {
                _logger?.LogWarning("Invalid arguments for GET operation");
                return Enumerable.Empty<string>();
            }
            _logger?.LogInfo($" Attempt to GET {key} from message");

            try
            {
                // Both contexts are read up front. For traceparent the transport context takes
                // priority over the creation context.
                var transportContext = message.GetTransportContext();
                var creationContext = message.GetCreationContext();

                // Key matching is ordinal and case-sensitive, so "TraceParent" falls through to
                // the unknown-key branch.
                if (string.Equals(TraceParent, key))
                {
                    if ((transportContext is null) && (creationContext is null))
                    {
                        _logger?.LogWarning($"Received null context from message in GET {key} operation");
                        return null;
                    }
                    string traceParent = null;
                    List<string> tpList = new List<string>();
                    // The first context that yields a non-empty traceparent wins. The result is a
                    // single-element list, or null when neither context yields one.
                    if (transportContext is not null)
                    {
                        parser.ConvertTraceContextFieldsToTraceParent(transportContext, out traceParent);
                        if (!string.IsNullOrEmpty(traceParent))
                        {
                            tpList.Add(traceParent);
                            return tpList;
                        }
                    }
                    if (creationContext is not null)
                    {
                        parser.ConvertTraceContextFieldsToTraceParent(creationContext, out traceParent);
                        if (!string.IsNullOrEmpty(traceParent))
                        {
                            tpList.Add(traceParent);
                            return tpList;
                        }
                    }
                    return null;

                }
                else if (string.Equals(TraceState, key))
                {
                    if ((transportContext is null) && (creationContext is null))
                    {
                        _logger?.LogWarning($"Received null context from message in GET {key} operation");
                        return null;
                    }
                    // Transport state comes first, then creation state, joined by a comma. For
                    // example, "a=1" and "b=2" become "a=1,b=2". Whitespace-only states are
                    // skipped.
                    StringBuilder stateStringBuilder = new StringBuilder();

                    var tsList = new List<string>();
                    if (transportContext is not null)
                    {

                        string transportState = transportContext?.TraceState;

                        if ((!string.IsNullOrEmpty(transportState)) && !string.IsNullOrWhiteSpace(transportState))
                        {
                            stateStringBuilder.Append(transportState);
                        }
                    }

                    if (creationContext is not null)
                    {
                        string creationState = creationContext.TraceState;
                        if (!string.IsNullOrEmpty(creationState) && !string.IsNullOrWhiteSpace(creationState))
                        {
                            if (stateStringBuilder.Length > 0)
                            {
                                stateStringBuilder.AppendFormat(",{0}", creationState);
                            }
                            else
                            {
                                stateStringBuilder.Append(creationState);
                            }
                        }

                    }

                    if (stateStringBuilder.ToString().Length > 0)
                    {
                        tsList.Add(stateStringBuilder.ToString());
                    }

                    // Returns an empty list, not null, when both contexts exist but carry no
                    // state.
                    return tsList;

                }
                else if (string.Equals(BaggageName, key))
                {
                    var baggage = message.GetBaggage();
                    if (baggage is null)
                    {
                        _logger?.LogError("Received null baggage from MessageTracingExtensions");
                        return null;
                    }

                    var list = new List<string>();
                    // A baggage holder without a value gives an empty list. A missing holder gives
                    // null.
                    if (baggage.Baggage is not null)
                    {
                        list.Add(baggage.Baggage);
                    }
                    return list;
                }

                _logger?.LogWarning("Unknown key for Get operation received");
                // An unknown key gives an empty sequence, not null.
                return Enumerable.Empty<string>();
            }
            catch (Exception e)
            {
                _logger?.LogWarning($"Failed to extract {key} from message: {e}");
            }
            // Any exception inside the lookup is logged and turned into an empty sequence, so the
            // getter does not throw from that block.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Internal method that implements the setter interface <see cref="Setter"/>
        /// </summary>
        /// <param name="message">A valid message from the queue</param>
        /// <param name="key">Predefined keys used by the system.</param>
        /// <param name="value">Strings used for same key.</param>
        private static void InternalSetter(IMessage message, string key, string value)
        {
            try
            {
                if (message is null)
                {
                    _logger?.LogWarning($"Received null message while trying to set key {key}");
                    return;
                }

                // An empty value returns before parsing, so the parser never receives null or ""
                // from this path.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                {
                    _logger?.LogWarning($"Invalid argument received in Setter: key is {key}, value is {value}");
                    return;
                }

                if (string.Equals(TraceParent, key))
                {
                    var traceContext = message.GetContextSetter();
                    if (traceContext == null)
                    {
                        _logger?.LogError("Received null context setter from MessageTracingExtensions.");
                        return;
                    }

                    // Fields are written only after the whole traceparent parses. A malformed
                    // value leaves the context untouched.
                    if (parser.GetTraceContextPropertiesFromTraceParent(value, out var traceId, out var spanId, out var traceFlags))
                    {
                        try
                        {
                            traceContext.TraceId = traceId;
                            traceContext.SpanId = spanId;
                            traceContext.Sampled = traceFlags;
                        }
                        catch (Exception exception)
                        {
                            _logger?.LogWarning($"Failed to set trace parent: {exception}");
                            return;
                        }

                        _logger?.LogInfo($"Set TraceId: {traceId} SpanId: {spanId} IsSampled: {traceFlags}");

                    }
                    else
                    {
                        _logger?.LogError("Invalid Trace parent argument for SET operation ");
                        return;
                    }
                }

                else if (string.Equals(TraceState, key))
                {
                    var traceContext = message.GetContextSetter();

                    if (traceContext == null)
                    {
                        _logger?.LogError("Received null context setter from MessageTracingExtensions.");
                        return;
                    }

                    // Null from the parse, or a state with no members, makes GetTraceState return
                    // null, and then nothing is written.
                    var traceStates = parser.TryParseTraceState(value);

                    var parsedState = parser.GetTraceState(traceStates);

                    if (parsedState != null)
                    {
                        try
                        {
                            traceContext.TraceState = parsedState;
                        }
                        catch (OperationErrorException)
                        {
                            // The log text reports this exception as a trace state set before any
                            // trace parent.
                            _logger?.LogWarning("No context found to set the trace state. Attempt to set trace state without setting trace parent");
                        }
                        catch (Exception e)
                        {
                            _logger?.LogWarning($"Failed to set trace state {e}");
                        }

                    }
                }

                else if (string.Equals(BaggageName, key))
                {
                    var baggage = message.GetBaggage();
                    if (baggage is null)
                    {
                        _logger?.LogError("Received null Baggage from MessageTracingExtensions ");
                        return;
                    }
                    baggage.Baggage = value;
                }
            }
            catch (Exception e)
            {
                // Unlike the getter, the setter logs and then rethrows unexpected exceptions to
                // the caller.
                _logger?.LogError($"{e}");
                throw;
            }
        }

        /// <summary>
        /// Name of the baggage key.
        /// </summary>
        private const string BaggageName = "baggage";

        /// <summary>
        /// Name of the traceParent key.
        /// </summary>
        private const string TraceParent = "traceparent";

        /// <summary>
        /// Name of the traceState key.
        /// </summary>
        private const string TraceState = "tracestate";

        private static readonly TraceContextParser parser;

        /// <summary>
        /// Internal logger for setter and getter implementation.
        /// </summary>
        private static readonly ISolLogger _logger;
    }

    /// <summary>
    /// Implements logic of parsing and collecting traceContext from message
    /// </summary>
    internal class TraceContextParser
    {

        public TraceContextParser(ISolLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Method to split and extract trace states that are supported by Brararia Messaging.
        /// </summary>
        /// <param name="traceState">A trace state string</param>
        /// <returns>Returns an IDictionary object that contains valid states supported by Brararia, null if trace States are not valid and non empty</returns>
        internal IDictionary<string, string> TryParseTraceState(string traceState)
        {
            var dictionary = new Dictionary<string, string>();
            // Empty entries are dropped, so "a=1,,b=2" counts as two members.
            string[] keyValuePairs = traceState.Split(EntryDelimiter, StringSplitOptions.RemoveEmptyEntries);
            // More than MaxMembers (32) members rejects the whole state with null.
            if (keyValuePairs.Length > MaxMembers)
            {
                return null;
            }

            for (int i = 0; i <= keyValuePairs.Length - 1; i++)
            {
                string member = keyValuePairs[i];
                int separatorIndex = member.IndexOf(KeyValueDelimiter);
                // A member without '=' rejects the whole state.
                if (separatorIndex == -1)
                {
                    return null;
                }

                // Only the first '=' splits a member, so "k=a=b" gives key "k" and value "a=b".
                string key = member.Substring(0, separatorIndex).Trim();
                string value = member.Substring(separatorIndex + 1).Trim();
                dictionary[key] = value;
            }

            // A smaller count means a trimmed key repeated, so duplicates reject the whole state.
            // For example, "a=1, a=2" is rejected.
            if (dictionary.Count != keyValuePairs.Length)
            {
                return null;
            }

            _logger?.LogInfo($"Received Trace state {dictionary}");

            return dictionary;
        }

        /// <summary>
        /// Method to convert IDictionary into a string.
        /// </summary>
        /// <param name="pairs">IDictionary with key-value mapping.</param>
        /// <returns>A string with Key-value pairs</returns>
        internal string GetTraceState(IDictionary<string, string> pairs)
        {
            // Null, from a rejected parse, and empty both map to null so the setter can skip the
            // write.
            if (pairs == null || pairs.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                if (sb.Length != 0)
                {
                    sb.Append(EntryDelimiter);
                }
                sb.Append(pair.Key).Append(KeyValueDelimiter).Append(pair.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Method to parse traceParent and save values needed for OTEL from string.
        /// </summary>
        /// <param name="value">string parameter containing traceParent supplied for the SET operation</param>
        /// <param name="traceId">Out byte[] of size 16 bytes for traceId</param>
        /// <param name="spanId">Out byte[] of size 8 bytes for spanId</param>
        /// <param name="traceFlags">Required for reporting that a span was sampled.</param>
        /// <returns>True when traceParent is found and extracted else false.</returns>
        internal bool GetTraceContextPropertiesFromTraceParent(string value, out byte[] traceId, out byte[] spanId, out bool traceFlags)
        {
            traceId = null;
            spanId = null;
            traceFlags = false;
            try
            {
                var items = value.Split('-');
                // Needs exactly four dash-separated parts, version "00", a 32-hex trace id and a
                // 16-hex span id. For example, "00-<32 hex>-<16 hex>-01" gives a 16-byte traceId,
                // an 8-byte spanId and sampled = true.
                if (items.Length == 4 && items[0] == Version && items[1].Length == TraceIdLength && items[2].Length == SpanIdLength)
                {
                    traceId = ConvertHexStringToByteArray(items[1]);
                    spanId = ConvertHexStringToByteArray(items[2]);
                    // Any flags text other than "00" counts as sampled.
                    traceFlags = traceFlags || items[3] != Version;
                    _logger?.LogInfo("Received valid Trace Parent while setting trace data");
                    return true;
                }
            }
            catch (Exception exception)
            {
                // A non-hex digit throws FormatException from Convert.ToByte and ends up here as
                // false.
                _logger?.LogWarning($"Error parsing trace parent while setting trace data in the message{exception}");
                return false;
            }

            _logger?.LogInfo("Failed to parse Trace Parent while setting trace data in message");
            return false;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte. For example, "0aff" becomes {0x0A, 0xFF}.
        /// Callers pass only even lengths, checked against TraceIdLength and SpanIdLength.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string v)
        {
            var result = new byte[v.Length / 2];
            for (int i = 0; i < v.Length; i += 2)
            {
                result[i / 2] = Convert.ToByte(v.Substring(i, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Method to convert brararia TraceContext to openTelemetry traceData.
        /// </summary>
        /// <param name="traceContext">Brararia ITraceContext to retrieve tracing data</param>
        /// <param name="traceParent">Required for Context propagation and Span linking</param>
        internal void ConvertTraceContextFieldsToTraceParent(ITraceContext traceContext, out string traceParent)
        {
            var sb = new StringBuilder();
            if (traceContext is null || traceContext.TraceId is null || traceContext.SpanId is null)
            {
                traceParent = null;
                _logger?.LogInfo("Invalid trace context received from message while extracting context from message");
                return;
            }
            try
            {
                var traceIdStr = GetStringFromByteArrayWithoutDelimiter(traceContext.TraceId);
                var spanIdStr = GetStringFromByteArrayWithoutDelimiter(traceContext.SpanId);
                // The flags field is written as "01" when sampled and "00" otherwise, so a round
                // trip keeps only the sampled bit.
                var traceFlags = !traceContext.Sampled ? Version : "01";
                sb.AppendFormat("{0}-{1}-{2}-{3}", Version, traceIdStr, spanIdStr, traceFlags);
                traceParent = sb.ToString();
                _logger?.LogInfo($"Extracted valid trace context from message");
            }
            catch (Exception exception)
            {
                traceParent = null;
                _logger?.LogWarning($"Error parsing trace context while extracting trace data from message {exception}");
                return;
            }
        }

        private static string GetStringFromByteArrayWithoutDelimiter(byte[] value)
        {
            // BitConverter gives "0A-FF". This returns lowercase "0aff" to match the hex form
            // parsed above.
            return BitConverter.ToString(value).ToLower().Replace("-", string.Empty);
        }

        private const int MaxMembers = 32;
        private const int TraceIdLength = 32;
        private const int SpanIdLength = 16;
        private const string Version = "00";

        private readonly ISolLogger _logger;

        private static readonly char[] EntryDelimiter = new char[] { ',' };
        private static readonly char KeyValueDelimiter = '=';
    }
}
