/*
 * Turns the counters held in a PerfStats object, and the naming settings of a ClientProperties
 * object, into multi-line report text. Every method is static and builds its result in a fresh
 * StringBuilder, which it returns without printing anything, so the methods share no state and can
 * be called in any order. Most reports read single counters through GetStat or rates through
 * GetThruPut. The order-check, CID, demux and order-memory reports walk per-key collections on
 * PerfStats instead. Most methods take a caller-supplied title line, and each returns a
 * self-contained block of text.
 */
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using System;
using System.Text;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    /// <summary>
    /// Holder of report formatters only; it declares no fields, so nothing carries over from one
    /// call to the next.
    /// </summary>
    public class DisplayUtils
    {
        /// <summary>
        /// Builds the overall receive summary: a dashed separator, the title, the received count,
        /// the discard-indication count and the computed throughput.
        /// </summary>
        public static string Summary(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("-------------------------------------------------");
            // Lines written with AppendFormat here end in a trailing space and a literal \n, while
            // the separator line uses AppendLine and so Environment.NewLine.
            builder.AppendFormat("{0} \n", title);
            builder.AppendFormat("Total Messages received accross all subscribers = {0} \n", stats.GetStat(PerfStats.StatType.NumMsgsRecv));
            builder.AppendFormat("Messages received with discard indication = {0} \n", stats.GetStat(PerfStats.StatType.NumMsgsDiSet));
            // The rate uses the 0.## format, which keeps at most two decimals and drops trailing
            // zeros, so 1234.567 prints as 1234.57 and 500.0 prints as 500.
            builder.AppendFormat("Computed subscriber rate (msg/sec across all subscribers) = {0:0.##} \n", stats.GetThruPut(PerfStats.StatType.NumTputMsgs));

            return builder.ToString();
        }

        /// <summary>
        /// Reports totals of out-of-order, missing and duplicate ids across every stream in
        /// OooData, mixed with counters read straight from GetStat; with an empty OooData every
        /// list-based total prints as 0.
        /// </summary>
        public static string OrderCheckSummary(PerfStats stats, string title)
        {
            var totalOoo = 0L;
            var totalLost = 0L;
            var totalDup = 0L;
            var totalRedeliveredDup = 0L;
            var totalRepublishedDup = 0L;
            // Each total is the sum of list sizes over all streams, kept in a long so many large
            // per-stream lists cannot overflow an int sum. With two streams holding 3 and 4
            // out-of-order ids, the printed total is 7.
            foreach (var key in stats.OooData.Keys)
            {
                totalOoo += stats.OooData[key].OooMsgIds.Count;
            }
            // Each loop makes its own pass over the same keys and adds up one kind of list;
            // OrderCheckDetails computes the same five sums in a single pass.
            foreach (var key in stats.OooData.Keys)
            {
                totalLost += stats.OooData[key].LostMsgIds.Count;
            }
            foreach (var key in stats.OooData.Keys)
            {
                totalDup += stats.OooData[key].DupMsgIds.Count;
            }
            foreach (var key in stats.OooData.Keys)
            {
                totalRedeliveredDup += stats.OooData[key].RedeliveredDupMsgIds.Count;
            }
            foreach (var key in stats.OooData.Keys)
            {
                totalRepublishedDup += stats.OooData[key].RepublishedDupMsgIds.Count;
            }
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} \n", title);
            // The order-checked, redelivered and both replication-group lines come from GetStat,
            // not from the per-stream lists, so they are not derived from OooData.
            builder.AppendFormat("Total Msgs Order Checked        : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsOrderChecked));
            builder.AppendFormat("Total Out of Order Msgs         : {0}\n", totalOoo);
            builder.AppendFormat("Total Missing Msgs              : {0}\n", totalLost);
            builder.AppendFormat("Total Duplicate Msgs            : {0}\n", totalDup);
            builder.AppendFormat("Total Redelivered Msgs          : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsRedelivered));
            builder.AppendFormat("Total Redelivered Duplicate Msgs: {0}\n", totalRedeliveredDup);
            builder.AppendFormat("Total Republished Duplicate Msgs: {0}\n", totalRepublishedDup);
            builder.AppendFormat("Total Replication Group Message Id Duplicate Msgs: {0}\n", stats.GetStat(PerfStats.StatType.NumRepGrpMsgIdDuplicates));
            builder.AppendFormat("Total Replication Group Message Spool Id Changes : {0}\n", stats.GetStat(PerfStats.StatType.numRepGrpMsgIdSpoolChanges));
            return builder.ToString();
        }

        /// <summary>
        /// Produces per-stream detail only when some id list is non-empty. It first totals all five
        /// lists and returns an empty string if every total is zero, so a caller can append its
        /// result unconditionally.
        /// </summary>
        public static string OrderCheckDetails(PerfStats stats)
        {
            StringBuilder builder = new StringBuilder();
            var totalOoo = 0L;
            var totalLost = 0L;
            var totalDup = 0L;
            var totalRedeliveredDup = 0L;
            var totalRepublishedDup = 0L;
            foreach (var key in stats.OooData.Keys)
            {
                // The key is cast to int once, and that value both indexes OooData and is compared
                // with DEFAULT_STREAM_ID.
                int i = (int)key;
                totalOoo += stats.OooData[i].OooMsgIds.Count;
                totalLost += stats.OooData[i].LostMsgIds.Count;
                totalDup += stats.OooData[i].DupMsgIds.Count;
                totalRedeliveredDup += stats.OooData[i].RedeliveredDupMsgIds.Count;
                totalRepublishedDup += stats.OooData[i].RepublishedDupMsgIds.Count;
            }
            // If one stream holds 2 lost ids and every other list is empty, totalLost is 2 and the
            // block is written; with all totals at zero nothing is appended, not even the client
            // header.
            if (totalOoo > 0 || totalLost > 0 || totalDup > 0 || totalRedeliveredDup > 0 || totalRepublishedDup > 0)
            {
                builder.AppendFormat("Message Order Details Client: {0}\n", stats.ClientName);
                foreach (var key in stats.OooData.Keys)
                {
                    int i = (int)key;
                    builder.Append("  Stream: ");
                    // The default stream is labelled DEFAULT instead of its numeric id; every
                    // other stream prints its number.
                    if (i == PerfStats.DEFAULT_STREAM_ID)
                        builder.Append("DEFAULT");
                    else
                        builder.Append(i);
                    builder.Append("\n");
                    // The contents of a stream's lists come from that entry's own ToString, so
                    // their layout is decided there and not in this method.
                    builder.Append(stats.OooData[i].ToString());
                }
                // A blank line closes the detail block so that it stands apart from whatever
                // follows.
                builder.Append("\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Output PerfStats on the CRC data
        /// </summary>
        /// <param name="stats">Publisher statistics</param>
        /// <param name="title">Title to display above statistics data</param>
        /// <returns>String to be displayed</returns>
        public static string MsgIntegrity(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Overall OK and ERRORS totals come first, followed by OK and ERRORS pairs for XML
            // payload, attachment, user data and structured data, each read as its own counter.
            builder.AppendFormat("Total Messages with OK          = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcOk));
            builder.AppendFormat("Total Messages with ERRORS      = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcFail));
            builder.AppendFormat("Msgs with xml payload OK        = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcXmlPayloadOk));
            builder.AppendFormat("Msgs with xml payload ERRORS    = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcXmlPayloadFail));
            builder.AppendFormat("Msgs with attachment OK         = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcBinAttachOk));
            builder.AppendFormat("Msgs with attachment ERRORS     = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcBinAttachFail));
            builder.AppendFormat("Msgs with userdata OK           = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcUdOk));
            builder.AppendFormat("Msgs with userdata ERRORS       = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcUdFail));
            builder.AppendFormat("Msgs with stuctured data OK     = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcSdmOk));
            builder.AppendFormat("Msgs with stuctured data ERRORS = {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCrcSdmFail));

            return builder.ToString();
        }

        /// <summary>
        /// Display latency statistics 
        /// </summary>
        /// <param name="stats">Latency statistics</param>
        /// <param name="title">Title to display above latency statistics</param>
        /// <returns>String to be displayed</returns>
        public static string Latency(PerfStats stats, string title, bool fullStats)
        {
            StringBuilder builder = new StringBuilder();
            double dTemp;

            // The latency header block is always written. fullStats only adds the minimum, the
            // maximum and the standard deviation around the average and the percentile lines.
            builder.AppendLine("Latency Info:");
            // Values use 0.##, so a latency of 12.345 us prints as 12.35 and 12.0 prints as 12.
            builder.AppendFormat("Individual latency bucket size = {0:0.##} us\n", stats.LatencyBucketSizeInMicroseconds);
            builder.AppendFormat("Latency warmup                 = {0:0.##} s\n", stats.LatencyWarmupInSec);
            builder.AppendFormat("Latency Messages received      = {0:0.##} \n", stats.GetStat(PerfStats.StatType.NumLatencyMsgs));
            builder.AppendFormat("Latency msg rate (msg/sec)     = {0:0.##} \n", stats.GetThruPut(PerfStats.StatType.NumLatencyMsgs));

            builder.AppendLine("");
            builder.AppendLine(title);

            if (fullStats)
                builder.AppendFormat("Minimum latency for subs       = {0:0.##} us\n", stats.MinLatencyInMicroseconds);
            builder.AppendFormat("Average latency for subs       = {0:0.##} us\n", stats.AverageLatencyInMicroseconds);
            // A result of exactly 0.0 is taken to mean the percentile could not be computed, and
            // the fallback message is written in place of the figure; a percentile that really
            // equals zero therefore also prints that message.
            dTemp = stats.GetPercentileLatencyInMicroseconds(50.0);
            if (dTemp != 0.0)
                builder.AppendFormat("50th percentile latency        = {0:0.##} us\n", dTemp);
            else
                builder.AppendLine("Cannot compute 50th percentile; not enough latency buckets");
            // The same test-and-fallback pattern repeats for the 95th, 99th and 99.9th
            // percentiles, each with a fresh call to GetPercentileLatencyInMicroseconds.
            dTemp = stats.GetPercentileLatencyInMicroseconds(95.0);
            if (dTemp != 0.0)
                builder.AppendFormat("95th percentile latency        = {0:0.##} us\n", dTemp);
            else
                builder.AppendLine("Cannot compute 95th percentile; not enough latency buckets");

            dTemp = stats.GetPercentileLatencyInMicroseconds(99.0);
            if (dTemp != 0.0)
                builder.AppendFormat("99th percentile latency        = {0:0.##} us\n", dTemp);
            else
                builder.AppendLine("Cannot compute 99th percentile; not enough latency buckets");

            dTemp = stats.GetPercentileLatencyInMicroseconds(99.9);
            if (dTemp != 0.0)
                builder.AppendFormat("99.9th percentile latency      = {0:0.##} us\n", dTemp);
            else
                builder.AppendLine("Cannot compute 99.9th percentile; not enough latency buckets");

            // In full mode the minimum comes before the average, and the maximum and standard
            // deviation close the block after the percentiles.
            if (fullStats)
            {
                builder.AppendFormat("Maximum latency for subs       = {0:0.##} us\n", stats.MaxLatencyInMicroseconds);
                builder.AppendFormat("Standard Deviation             = {0:0.##} us\n", stats.GetStandardDeviationInMicroseconds());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Outputs PerfStats on CID's (consumer IDs)
        /// </summary>
        /// <param name="stats">The PerfStats object containing the data</param>
        /// <param name="title">Title to display above statistics data</param>
        /// <returns>String to be displayed</returns>
        public static string Cid(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Keys are enumerated as long and narrowed to int, and the narrowed value is used both
            // for printing and for looking up the count.
            foreach (long long_key in stats.CidStats.Keys)
            {
                int int_key = (int)long_key;
                // The {0,10} alignment right-justifies the id in ten characters, so CID 42 prints
                // as eight spaces followed by 42.
                builder.AppendFormat("CID: {0,10} - Msgs: {1}\n", int_key, stats.CidStats[int_key]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Output statistics returned by a Message Content Checking operation
        /// </summary>
        /// <param name="stats">Statistics object which should contain the output data</param>
        /// <param name="title">Title to display above statistics data</param>
        /// <returns>String to be displayed</returns>
        public static string MsgContentCheck(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Received Total is the same NumMsgsRecv counter that Summary prints. The content-kind
            // counters below are read on their own, and nothing here relates them to that total.
            builder.AppendFormat("Received Total         : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsRecv));
            builder.AppendFormat("With XML payload       : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsXmlPayload));
            builder.AppendFormat("With Binary Attachment : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsBinAttach));
            builder.AppendFormat("With user data         : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsUd));
            builder.AppendFormat("With consumer IDs      : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsCid));
            builder.AppendFormat("With topics            : {0}\n", stats.GetStat(PerfStats.StatType.NumMsgsTopic));

            return builder.ToString();
        }

        /// <summary>
        /// Output caching statistics on the caching operation
        /// </summary>
        /// <param name="stats">Statistics containing the caching counters</param>
        /// <param name="title">Title to display above statistics data</param>
        /// <returns>String to be displayed</returns>
        public static string CacheStats(PerfStats stats, long numRespDisc, string title)
        {
            // numRespDisc is passed in rather than read from stats, and it is printed last, after
            // the ten counters taken from GetStat.
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            builder.AppendFormat("Num Requests Sent           = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqSent));
            builder.AppendFormat("Num Responses Recv          = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheRespRecv));
            builder.AppendFormat("Num Requests Completed OK   = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqOk));
            builder.AppendFormat("Num Requests Incomp no data = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqIncompNoData));
            builder.AppendFormat("Num Requests Incomp suspect = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqIncompSuspect));
            builder.AppendFormat("Num Requests Incomp timeout = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqIncompTimeout));
            builder.AppendFormat("Num Requests Errored        = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheReqError));
            builder.AppendFormat("Num Live Data Msgs Recv     = {0}\n", stats.GetStat(PerfStats.StatType.NumLiveMsgsRecv));
            builder.AppendFormat("Num Cached Data Msgs Recv   = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheMsgsRecv));
            builder.AppendFormat("Num Msgs Recv Suspect       = {0}\n", stats.GetStat(PerfStats.StatType.NumCacheSuspectRecv));
            builder.AppendFormat("Num Resp Discarded          = {0}\n", numRespDisc);

            return builder.ToString();
        }

        /// <summary>
        /// Output how the names will be created given a ClientProperties
        /// </summary>
        /// <param name="clientProps">ClientProperties containing the prefixes etc</param>
        /// <returns>String to be displayed</returns>
        public static string ClientNameDetails(ClientProperties clientProps)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("Client naming used:");
            // The id, username and client name are each generated with the argument 1, so these
            // lines show what the generators return for that single value.
            builder.AppendFormat("\tlogging ID   = {0}\n", clientProps.GenerateClientIdStr(1));
            builder.Append("\tusername     = ");
            // Router generated. is shown only when the username is exactly the empty string and
            // the scheme is exactly client-certificate or kerberos; string == compares ordinally
            // and is case-sensitive, so a scheme spelled Kerberos goes to GenerateClientUsername.
            if (clientProps.Username == "" && (clientProps.AuthenticationScheme == "client-certificate" || clientProps.AuthenticationScheme == "kerberos"))
                builder.Append("Router generated.");
            else
                builder.Append(clientProps.GenerateClientUsername(1));
            builder.Append("\n");
            builder.AppendFormat("\tvpn          = {0}\n", clientProps.Vpn);
            builder.Append("\tclient names = ");
            // An empty prefix is reported as API generated.; a null prefix does not equal the
            // empty string, so it goes to GenerateClientName.
            if (clientProps.ClientNamePrefix == "")
                builder.Append("API generated.");
            else
                builder.Append(clientProps.GenerateClientName(1));
            builder.Append("\n");

            return builder.ToString();
        }

        public static string OrderMemory(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Entries print on a single line after the title, with nothing between them but the
            // leading space and trailing comma from the format.
            foreach (var key in stats.OrderMemory)
            {
                // x16 pads an integer to sixteen lowercase hex digits, so 255 prints as
                // 0x00000000000000ff. Every entry ends with a comma, including the last, and an
                // empty collection yields only the title and a bare newline.
                builder.AppendFormat(" 0x{0:x16},", key);
            }
            builder.Append("\n");
            return builder.ToString();
        }

        public static string Demux(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Entries appear in the enumeration order of DemuxStats.Keys, and each count is looked
            // up again by its key.
            foreach (var key in stats.DemuxStats.Keys)
            {
                builder.AppendFormat("ID: {0:10} - Msgs: {1}\n", key, stats.DemuxStats[key]);
            }

            return builder.ToString();
        }

        public static string MessageObjectTypeCheck(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // These lines are built by string concatenation with AppendLine, so they end in
            // Environment.NewLine rather than the literal \n used by the AppendFormat reports.
            builder.AppendLine("Total Messages OK         = " + stats.GetStat(PerfStats.StatType.numMsgsReceivedObjectTypeOk));
            builder.AppendLine("Total Messages FAIL       = " + stats.GetStat(PerfStats.StatType.numMsgsReceivedObjectTypeFail));

            return builder.ToString();
        }

        public static string Serdes(PerfStats stats, string title)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(title);
            // Six counters are read one at a time; serialize and deserialize each get an OK count,
            // a plain failure count and a separate validation-failure count.
            builder.AppendLine("Total Serialize OK                = " + stats.GetStat(PerfStats.StatType.NumMsgsSerializeOk));
            builder.AppendLine("Total Serialize FAIL              = " + stats.GetStat(PerfStats.StatType.NumMsgsSerializeFail));
            builder.AppendLine("Total Serialize Validation FAIL   = " + stats.GetStat(PerfStats.StatType.NumMsgsSerializeValidationFail));
            builder.AppendLine("Total Deserialize OK              = " + stats.GetStat(PerfStats.StatType.NumMsgsDeserializeOk));
            builder.AppendLine("Total Deserialize FAIL            = " + stats.GetStat(PerfStats.StatType.NumMsgsDeserializeFail));
            builder.AppendLine("Total Deserialize Validation FAIL = " + stats.GetStat(PerfStats.StatType.NumMsgsDeserializeValidationFail));

            return builder.ToString();
        }
    }
}
