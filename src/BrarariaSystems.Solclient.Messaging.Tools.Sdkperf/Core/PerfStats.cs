/*
 * Collects receive-side performance statistics for a messaging client: event counters, first and
 * last receive times, latency totals and a latency histogram, per-stream message-id order
 * checking, and per-key counts. Callers feed it events through IncStat, IncStatWithTime,
 * IncLatency, CheckOrder and the other Inc and Update methods. Reports are then derived from the
 * accumulated state: throughput, percentiles, standard deviation and formatted text. Instances
 * built with the same bucket count and granularity can be merged with Aggregate. Commit and
 * Rollback move each stream's expected-next-id position between a saved point and the live one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PubSubLog;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
   public class PerfStats
   {
      /// <summary>
      /// Each member's numeric value indexes m_stats, so values run densely from 0. NumStatTypes
      /// therefore equals the number of counters, and it sizes the array and bounds the loop in
      /// Aggregate.
      /// </summary>
      public enum StatType
      {
         NumMsgsRecv = 0,
         NumLatencyMsgs,
         NumTputMsgs,
         NumMsgsCrcOk,
         NumMsgsCrcFail,
         NumMsgsCrcXmlPayloadOk,
         NumMsgsCrcXmlPayloadFail,
         NumMsgsCrcBinAttachOk,
         NumMsgsCrcBinAttachFail,
         NumMsgsCrcUdOk,
         NumMsgsCrcUdFail,
         NumMsgsCrcSdmOk,
         NumMsgsCrcSdmFail,
         NumMsgsXmlPayload,
         NumMsgsBinAttach,
         NumMsgsUd,
         NumMsgsCid,
         NumMsgsTopic,
         NumMsgsOrderChecked,
         NumMsgsRedelivered,
         NumCacheReqSent,
         NumCacheRespRecv,    // Total; ok, suspect, incomp
         NumLiveMsgsRecv,
         NumCacheMsgsRecv,    // Total; live, cache, discard ind
         NumCacheSuspectRecv,
         NumCacheReqOk,
         NumCacheReqIncompNoData,
         NumCacheReqIncompSuspect,
         NumCacheReqIncompTimeout,
         NumCacheReqIncompCancelled,
         NumCacheReqError,
         NumMsgsDiSet,
         PsmNumTimesBehind,
         NumAckEvents,
         NumNackEvents,
         NumPubMsgsAcked,
         NumRepGrpMsgIdDuplicates,
         numRepGrpMsgIdSpoolChanges,
         numMsgsReceivedObjectTypeOk,
         numMsgsReceivedObjectTypeFail,
         NumMsgsSerializeOk,
         NumMsgsSerializeFail,
         NumMsgsDeserializeOk,
         NumMsgsDeserializeFail,
         NumMsgsSerializeValidationFail,
         NumMsgsDeserializeValidationFail,
         // The next line must remain the last line
         NumStatTypes,
      };

      public static readonly int DEFAULT_STREAM_ID = -1;

      private static readonly Logger logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Order-tracking state for one stream: ids found missing, ids seen again, out-of-order
      /// arrivals, the last in-sequence id and a saved copy of that id for rollback.
      /// </summary>
      public class SingleStreamOrderCheckingData
      {
         public List<long> m_lostMsgIds;
         public List<long> m_dupMsgIds;
         public List<long> m_redeliveredDupMsgIds;
         public List<long> m_republishedDupMsgIds;
         /// <summary>
         /// Keys are message ids that arrived below the current position; each value is the
         /// PrevMsgId in force when that id arrived.
         /// </summary>
         public Dictionary<long, long> m_oooMsgIds;
         /// <summary>
         /// Highest id accepted so far in sequence; the next expected id is this plus one.
         /// </summary>
         public long m_prevMsgId;
         public long m_prevCommittedMsgId;

         public List<long> LostMsgIds
         {
            get { return m_lostMsgIds; }
            set { m_lostMsgIds = value; }
         }

         public List<long> DupMsgIds
         {
            get { return m_dupMsgIds; }
            set { m_dupMsgIds = value; }
         }

         public List<long> RedeliveredDupMsgIds
         {
            get { return m_redeliveredDupMsgIds; }
            set { m_redeliveredDupMsgIds = value; }
         }

         public List<long> RepublishedDupMsgIds
         {
            get { return m_republishedDupMsgIds; }
            set { m_republishedDupMsgIds = value; }
         }

         public Dictionary<long, long> OooMsgIds
         {
            get { return m_oooMsgIds; }
            set { m_oooMsgIds = value; }
         }

         public long PrevMsgId
         {
            get { return m_prevMsgId; }
            set { m_prevMsgId = value; }
         }

         public long PrevCommittedMsgId
         {
            get { return m_prevCommittedMsgId; }
            set { m_prevCommittedMsgId = value; }
         }

         /// <summary>
         /// PrevCommittedMsgId keeps its default of 0 here; CheckOrder sets both positions when it
         /// creates a stream.
         /// </summary>
         public SingleStreamOrderCheckingData()
         {
            LostMsgIds = new List<long>();
            DupMsgIds = new List<long>();
            RedeliveredDupMsgIds = new List<long>();
            RepublishedDupMsgIds = new List<long>();
            OooMsgIds = new Dictionary<long, long>();
            PrevMsgId = 0;
         }

         public SingleStreamOrderCheckingData(SingleStreamOrderCheckingData input)
         {
            // Performs a deep copy
            LostMsgIds = new List<long>(input.LostMsgIds);
            DupMsgIds = new List<long>(input.DupMsgIds);
            RedeliveredDupMsgIds = new List<long>(input.RedeliveredDupMsgIds);
            RepublishedDupMsgIds = new List<long>(input.RepublishedDupMsgIds);
            OooMsgIds = new Dictionary<long, long>(input.OooMsgIds);
            PrevMsgId = input.PrevMsgId;
            PrevCommittedMsgId = input.PrevCommittedMsgId;
         }

         /// <summary>
         /// Lists are appended, so entries present in both sides appear twice. For out-of-order ids
         /// this object's existing value wins over the input's. Positions are not merged.
         /// </summary>
         public void Aggregate(SingleStreamOrderCheckingData input)
         {
            LostMsgIds.AddRange(input.LostMsgIds);
            DupMsgIds.AddRange(input.DupMsgIds);
            RedeliveredDupMsgIds.AddRange(input.RedeliveredDupMsgIds);
            RepublishedDupMsgIds.AddRange(input.RepublishedDupMsgIds);

            var inIter = input.OooMsgIds.GetEnumerator();
            while (inIter.MoveNext())
            {
               if (!OooMsgIds.ContainsKey(inIter.Current.Key))
               {
                  OooMsgIds.Add(inIter.Current.Key, inIter.Current.Value);
               }
            }
         }

         public void Commit()
         {
            // Saves the current position so a later Rollback can return to it.
            m_prevCommittedMsgId = m_prevMsgId;
         }

         /// <summary>
         /// Only the position rewinds; the lost, duplicate and out-of-order records are kept. For
         /// example, after Commit at id 10 and arrivals up to 15, Rollback makes 11 the expected id
         /// again, so replayed 11 to 15 count as in sequence.
         /// </summary>
         public void Rollback()
         {
            m_prevMsgId = m_prevCommittedMsgId;
         }

         public override string ToString()
         {
            StringBuilder stats = new StringBuilder();
            if (OooMsgIds.Count > 0)
            {
               // Each entry prints as (id:position at arrival).
               stats.Append("    ooo : ");
               foreach (long id in OooMsgIds.Keys)
               {
                  int intId = (int)id;
                  stats.AppendFormat("({0}:{1}) ", intId, OooMsgIds[intId]);
               }
               stats.Append("\n");
            }
            if (LostMsgIds.Count > 0)
            {
               // Show as list of gaps
               long start = LostMsgIds[0];
               long end = start;
               stats.Append("    lost: ");
               stats.AppendFormat("({0}", start);
               // Consecutive ids are merged into ranges. For [6,7,8,12] the loop extends 6 to 8,
               // then 12 > 8+1 closes "(6-8" and opens "(12", giving "(6-8)(12-12)".
               foreach (long id in LostMsgIds)
               {
                  if (id > end + 1)
                  {
                     stats.AppendFormat("-{0})", end);
                     start = id;
                     end = id;
                     stats.AppendFormat("({0}", id);
                  }
                  else
                  {
                     end = id;
                  }
               }
               stats.AppendFormat("-{0})\n", end);
            }
            if (DupMsgIds.Count > 0)
            {
               stats.Append("    dup : ");
               foreach (long id in DupMsgIds)
               {
                  stats.AppendFormat("{0} ", id);
               }
               stats.Append("\n");
            }
            if (RedeliveredDupMsgIds.Count > 0)
            {
               stats.Append(" red dup: ");
               foreach (long id in RedeliveredDupMsgIds)
               {
                  stats.AppendFormat("{0} ", id);
               }
               stats.Append("\n");
            }
            if (RepublishedDupMsgIds.Count > 0)
            {
               stats.Append("rpub dup: ");
               foreach (long id in RepublishedDupMsgIds)
               {
                  stats.AppendFormat("{0} ", id);
               }
               stats.Append("\n");
            }
            return stats.ToString();
         }
      }

      private string m_clientName;
      /// <summary>
      /// One running counter per StatType, indexed by the enum's integer value.
      /// </summary>
      private long[] m_stats = new long[(int)StatType.NumStatTypes];
      private Dictionary<long, SingleStreamOrderCheckingData> m_oooData;
      private List<long> m_orderMemory;
      /// <summary>
      /// Per key, a list of replication group message id strings, maintained by
      /// UpdateReplicationGroupMessageOOODetection.
      /// </summary>
      private Dictionary<object, List<string>> m_repGrpMsgOOODetection;
      private Dictionary<long, int> m_cidStats;
      private Dictionary<string, long> m_demuxStats;
      /// <summary>
      /// DateTime.MinValue means no timed event has been recorded yet; UpdateTimeReceived and
      /// Aggregate test for it.
      /// </summary>
      private DateTime m_receiveStartTime = DateTime.MinValue;
      private DateTime m_receiveEndTime = DateTime.MinValue;
      private long m_totalLatency;
      private TimeSpan m_latencyWarmUpSecs;
      private long m_minLatency;
      private long m_maxLatency;
      /// <summary>
      /// Histogram: a sample with a raw tick latency L goes in bucket L &gt;&gt;
      /// m_latencyGranularityFactor. The last bucket also takes every larger value.
      /// </summary>
      private long[] m_latencyBucketsVect;
      private int m_latencyGranularityFactor;
      private long m_psmMaxCyclesBehind;
      /// <summary>
      /// Clock ticks per second, used by TotalMicroSeconds to convert tick counts.
      /// </summary>
      private long m_frequency;
      private decimal m_toMicroseconds = 1000000;

      public string ClientName
      {
         get { return m_clientName; }
      }

      public Dictionary<long, SingleStreamOrderCheckingData> OooData
      {
         get { return m_oooData; }
      }

      public List<long> OrderMemory
      {
         get { return m_orderMemory; }
      }

      public Dictionary<long, int> CidStats
      {
         get { return m_cidStats; }
      }

      public Dictionary<string, long> DemuxStats
      {
         get { return m_demuxStats; }
      }

      public DateTime StartTime
      {
         get { return m_receiveStartTime; }
      }

      public DateTime EndTime
      {
         get { return m_receiveEndTime; }
      }

      public long TotalLatencyInMicroseconds
      {
         get { return m_totalLatency; }
      }

      public long MinLatencyInMicroseconds
      {
         // Returns 0 rather than the Int64.MaxValue starting value when no latency sample was
         // accepted.
         get { return (m_stats[(int)StatType.NumLatencyMsgs] > 0 ? m_minLatency : 0); }
      }

      public long AverageLatencyInMicroseconds
      {
         // Integer division of the microsecond total, e.g. a total of 1005 over 2 samples gives
         // 502.
         get { return (m_stats[(int)StatType.NumLatencyMsgs] > 0 ? m_totalLatency/m_stats[(int) StatType.NumLatencyMsgs] : 0); }
      }

      public long MaxLatencyInMicroseconds
      {
         get { return (m_stats[(int)StatType.NumLatencyMsgs] > 0 ? m_maxLatency : 0); }
      }

      public double PsmMaxCyclesBehindInMicroseconds
      {
         // m_psmMaxCyclesBehind starts at Int64.MinValue, so with no update this reports 0.0.
         get { return ((m_psmMaxCyclesBehind > 0) ? TotalMicroSeconds(m_psmMaxCyclesBehind) : 0.0); }
      }

      public long PsmMaxCyclesBehind
      {
         get { return ((m_psmMaxCyclesBehind > 0) ? m_psmMaxCyclesBehind : 0);}
      }

      public long[] LatencyBuckets
      {
         get { return m_latencyBucketsVect; }
      }

      public long LatencyGranularity
      {
         get { return m_latencyGranularityFactor; }
      }

      public double LatencyBucketSizeInMicroseconds
      {
         // Width of one histogram bucket, 2^factor ticks, in microseconds. At factor 15 and a
         // clock frequency of 1,000,000,000, that is 32768 ticks = 32.768 µs.
         get { return TotalMicroSeconds((long)1 << m_latencyGranularityFactor); }
      }

      public double LatencyWarmupInSec
      {
         get { return m_latencyWarmUpSecs.TotalMilliseconds / 1000; }
      }

      public PerfStats()
      {
         // Defaults: no name, 1024 buckets, granularity factor 15, half a second of latency
         // warm-up, and the high-resolution counter's frequency.
         Configure("", 1024, 15, 0.5, HighResolutionCounter.Frequency);
         // The extreme starting values let the first accepted sample replace both bounds.
         m_minLatency = Int64.MaxValue;
         m_maxLatency = Int64.MinValue;
         m_psmMaxCyclesBehind = Int64.MinValue;
      }

      public PerfStats(string subName, int latencyNumBuckets, int latencyGranularityFactor, double latencyWarmUpSecs, long clockFrequency)
      {
         Configure(subName, latencyNumBuckets, latencyGranularityFactor, latencyWarmUpSecs, clockFrequency);
         m_minLatency = Int64.MaxValue;
         m_maxLatency = Int64.MinValue;
         m_psmMaxCyclesBehind = Int64.MinValue;
      }

      /// <summary>
      /// Sets configuration and creates empty containers; it does not touch m_stats, the latency
      /// bounds or the times.
      /// </summary>
      public void Configure(string clientName, int latencyNumBuckets, int latencyGranularityFactor, double latencyWarmUpInSeconds, long clockFrequency)
      {
         m_clientName = clientName;
         m_latencyBucketsVect = new long[latencyNumBuckets];
         m_latencyGranularityFactor = latencyGranularityFactor;
         m_latencyWarmUpSecs = TimeSpan.FromSeconds(latencyWarmUpInSeconds);
         m_frequency = clockFrequency;
         m_oooData = new Dictionary<long, SingleStreamOrderCheckingData>();
         m_orderMemory = new List<long>();
         m_repGrpMsgOOODetection = new Dictionary<object, List<string>>();
         m_cidStats = new Dictionary<long, int>();
         m_demuxStats = new Dictionary<string, long>();
      }

      /// <summary>
      /// Copies only another instance's configuration, with a same-length but empty histogram. This
      /// makes the two compatible for Aggregate.
      /// </summary>
      public void Configure(PerfStats stats)
      {
         m_clientName = stats.m_clientName;
         m_latencyBucketsVect = new long[stats.m_latencyBucketsVect.Length];
         m_latencyGranularityFactor = stats.m_latencyGranularityFactor;
         m_latencyWarmUpSecs = stats.m_latencyWarmUpSecs;
         m_frequency = stats.m_frequency;
         m_oooData = new Dictionary<long, SingleStreamOrderCheckingData>();
         m_orderMemory = new List<long>();
         m_repGrpMsgOOODetection = new Dictionary<object, List<string>>();
         m_cidStats = new Dictionary<long, int>();
         m_demuxStats = new Dictionary<string, long>();
      }

      /// <summary>
      /// This function should NEVER be called by users outside of the library.
      /// Update the last activity time and the end time.
      /// </summary>
      /// <param name="timeReceived"></param>
      public void UpdateTimeReceived(DateTime timeReceived)
      {
         // The end time follows every timed event, while the start time is set only by the first
         // one.
         m_receiveEndTime = timeReceived;
         if((int)StatType.NumTputMsgs < m_stats.Length && m_stats.Length != 0)
         {
            // Snapshots the received count at the latest timed event, so NumTputMsgs holds the
            // number received up to the current end time.
            m_stats[(int)StatType.NumTputMsgs] = m_stats[(int)StatType.NumMsgsRecv];
         }
         else
         {
            Console.WriteLine("Index out of bounds in UpdateTimeReceived: m_stats length: "
                              + m_stats.Length +
                              " NumTputMsgs: " + (int)StatType.NumTputMsgs +
                              " NumMsgsRecv: " + (int)StatType.NumMsgsRecv);
         }
         if (m_receiveStartTime == DateTime.MinValue)
         {
            m_receiveStartTime = timeReceived;
         }
      }

      /// <summary>
      /// Reset all totals to zero.
      /// </summary>
      public void ResetStats()
      {
         // Counters, bounds, times, histogram and per-stream data are cleared; the name, bucket
         // count, granularity, warm-up and frequency are kept.
         m_stats = new long[(int)StatType.NumStatTypes];
         m_minLatency = Int64.MaxValue;
         m_maxLatency = Int64.MinValue;
         m_psmMaxCyclesBehind = Int64.MinValue;
         m_receiveStartTime = DateTime.MinValue;
         m_receiveEndTime = DateTime.MinValue;
         m_totalLatency = 0;
         int numBuckets = m_latencyBucketsVect.Length;
         m_latencyBucketsVect = new long[numBuckets];
         m_repGrpMsgOOODetection.Clear();
         m_orderMemory.Clear();
         m_cidStats.Clear();
         m_demuxStats.Clear();
         m_oooData.Clear();
      }

      /// <summary>
      /// Get the replication group message id list for the given key
      /// </summary>
      public List<string> GetReplicationGroupMessageOOODetectionList(object key)
      {
         try
         {
            // Returns the stored list itself, so callers' changes affect later detection; an
            // unknown key yields null.
            return m_repGrpMsgOOODetection[key];
         }
         catch (KeyNotFoundException)
         {
            return null;
         }
      }

      public void UpdateReplicationGroupMessageOOODetection(object key, string idToAdd, int index, bool incOOO, bool incSuidChange)
      {
         try
         {
            // The indexer throws KeyNotFoundException for a key not yet seen, which sends control
            // to the branch that creates the list.
            m_repGrpMsgOOODetection[key].Count.ToString();
         }
         catch (KeyNotFoundException)
         {
            // The first id for a key only starts its list; the flags are ignored and nothing is
            // counted on this call.
            List<string> message_list = new List<string>();
            message_list.Add(idToAdd);
            m_repGrpMsgOOODetection.Add(key, message_list);
            return;
         }
         // With neither flag set, the entry at index is overwritten; index must already exist in
         // the list.
         if (!(incOOO || incSuidChange))
            m_repGrpMsgOOODetection[key][index] = idToAdd;

         if(incOOO)
            IncStat(StatType.NumRepGrpMsgIdDuplicates);

         if(incSuidChange)
         {
            IncStat(StatType.numRepGrpMsgIdSpoolChanges);
            m_repGrpMsgOOODetection[key].Add(idToAdd);
         }
      }

      public bool CheckOrder(long streamId, long msgId, bool redelivered, bool republished)
      {
         // Ids of zero or below are not order-checked and always report as in order.
         if (msgId <= 0) return true;
         if (m_oooData.ContainsKey(streamId))
         {
            return CheckStreamOrder(m_oooData[streamId], msgId, redelivered, republished);
         }
         else
         {
            // The first message on a stream only establishes the position and is reported as in
            // order.
            SingleStreamOrderCheckingData data = new SingleStreamOrderCheckingData();
            // Set prevMsgId to the current message to avoid
            // a huge lost message detection if out of order
            // delivery starts without first message.
            data.PrevMsgId = msgId;
            // Context recover can cause a rollback to the start
            data.PrevCommittedMsgId = msgId - 1;
            m_oooData.Add(streamId, data);
            return true;
         }
      }

      /// <summary>
      /// Returns false for gaps, unexplained duplicates and late arrivals. Duplicates flagged as
      /// redelivered or republished are recorded separately and return true. For example, with
      /// PrevMsgId 5: id 6 is in order; id 9 records 6, 7 and 8 as lost and moves to 9; a later 7
      /// removes 7 from the lost list and records ooo[7]=9.
      /// </summary>
      public bool CheckStreamOrder(SingleStreamOrderCheckingData orderData, long msgId, bool redelivered, bool republished)
      {
         bool ok = true;
         long prevMsgId = orderData.PrevMsgId;

         if (msgId != prevMsgId + 1)
         {
            ok = false;

            // Out of order
            if (msgId < prevMsgId)
            {
               // See it we are filling in a gap (due to OOO or lost)
               int foundNdx = orderData.LostMsgIds.FindIndex(currId => { return msgId == currId; });
               if (foundNdx == -1)
               {
                  // No matching gap found. Dup due to redeliver, republish or EnableEliding
                  if (redelivered)
                  {
                     orderData.RedeliveredDupMsgIds.Add(msgId);
                     ok = true;
                  }
                  else if (republished)
                  {
                     orderData.RepublishedDupMsgIds.Add(msgId);
                     ok = true;
                  }
                  else
                  {
                     orderData.DupMsgIds.Add(msgId);
                     // A lower id that was never recorded lost is also recorded as out of order
                     // against the current position.
                     orderData.OooMsgIds[msgId] = prevMsgId;
                  }
               }
               else
               {
                  // Fill in the gap
                  orderData.LostMsgIds.RemoveAt(foundNdx);
                  orderData.OooMsgIds[msgId] = prevMsgId;
               }
            }
            // Possible lost 
            if (msgId > prevMsgId + 1)
            {
               // Real streams take awhile to wrap around. 10000
               // is big a enough cut off to avoid a huge spam output.
               // Otherwise kinda broken...
               if ((msgId - prevMsgId) > 10000)
               {
                  StringBuilder errorMsg = new StringBuilder();
                  errorMsg.AppendFormat("STATS {0}: ", m_clientName);
                  errorMsg.Append("Error during lost msg check. > 10000 msgs lost. ");
                  errorMsg.AppendFormat("Current msg ID: {0} ", prevMsgId);
                  errorMsg.AppendFormat("Next msg ID received: {0}", msgId);
                  Console.WriteLine(errorMsg.ToString());
               }
               else
               {
                  // Each skipped id is recorded individually; e.g. prev 5 and msg 9 adds 6, 7 and
                  // 8.
                  for (long lostMsgId = prevMsgId + 1; lostMsgId < msgId; lostMsgId++)
                  {
                     orderData.LostMsgIds.Add(lostMsgId);
                  }
               }
               orderData.PrevMsgId = msgId;
            }
            // Repeats of the current id; the position is unchanged.
            if (msgId == prevMsgId)
            {
               // Duplicate
               if (redelivered)
               {
                  orderData.RedeliveredDupMsgIds.Add(msgId);
                  ok = true;
               }
               else if (republished)
               {
                  orderData.RepublishedDupMsgIds.Add(msgId);
                  ok = true;
               }
               else
               {
                  orderData.DupMsgIds.Add(msgId);
               }
            }
         }
         else
         {
            // Normal Rx: Msg number is in enxt expected sequence
            orderData.PrevMsgId = msgId;
         }

         return ok;
      }

      public void UpdateOrderMemory(long msgId, int stream)
      {
         // Packs the stream number into bits 48 and up and keeps only the low 24 bits of msgId.
         // For example, stream 2 and id 0x1234567 give (2<<48)|0x234567.
         long mem = ((long)stream << 48) | ((long)0x00FFFFFF & msgId);
         m_orderMemory.Add(mem);
      }

      public bool IncStat(StatType type, long inc)
      {
         m_stats[(int)type] += inc;
         return true;
      }

      public bool IncStat(StatType type)
      {
         return IncStat(type, 1);
      }

      /// <summary>
      /// The counter is added before UpdateTimeReceived, so when type is NumMsgsRecv the
      /// NumTputMsgs snapshot includes this increment.
      /// </summary>
      public bool IncStatWithTime(StatType type, DateTime timeRecvd, long inc)
      {
         m_stats[(int)type] += inc;
         UpdateTimeReceived(timeRecvd);
         return true;
      }

      public bool IncStatWithTime(StatType type, DateTime timeRecvd)
      {
         return IncStatWithTime(type, timeRecvd, 1);
      }

      /// <summary>
      /// latency is in clock ticks. The microsecond value feeds min, max and total, while the raw
      /// tick value picks the bucket.
      /// </summary>
      public void IncLatency(DateTime timeRecvd, long latency)
      {
         UpdateTimeReceived(timeRecvd);
         // Ignore latency warmup period
         if (timeRecvd.Ticks >= (m_receiveStartTime + m_latencyWarmUpSecs).Ticks)
         {
            long latencyUs = (long)TotalMicroSeconds(latency);
            if (latencyUs < m_minLatency)
            {
               m_minLatency = latencyUs;
            }
            if (latencyUs > m_maxLatency)
            {
               m_maxLatency = latencyUs;
            }
            m_totalLatency += latencyUs;
            IncStat(StatType.NumLatencyMsgs);
            // E.g. 100000 ticks >> 15 = 3, so the sample lands in bucket 3.
            int bucketIndex = (int)(latency >> m_latencyGranularityFactor);
            if (bucketIndex >= m_latencyBucketsVect.Length)
            {
               bucketIndex = m_latencyBucketsVect.Length - 1;
            }
            if (bucketIndex < 0)
            {
               // A negative sample is still counted and can lower the minimum; only its bucket is
               // forced to 0.
               logger.Error("Negative latency: " + latencyUs);
               bucketIndex = 0;
            }
            m_latencyBucketsVect[bucketIndex] += 1;
         }
      }

      public void IncCidStats(IList<long> cids)
      {
         foreach (var id in cids)
         {
            // Ids are narrowed to int before use as keys.
            int cid = (int)id;
            if (!m_cidStats.ContainsKey(cid))
            {
               m_cidStats[cid] = 0;
            }
            m_cidStats[cid] += 1;
         }
      }

      public void IncDemuxStats(string demuxId)
      {
         if (!m_demuxStats.ContainsKey(demuxId))
         {
            m_demuxStats[demuxId] = 0;
         }
         m_demuxStats[demuxId] += 1;
      }

      public void UpdatePsmMaxCyclesBehind(long cycles)
      {
         if (cycles > m_psmMaxCyclesBehind)
         {
            m_psmMaxCyclesBehind = cycles;
         }
      }

      // ReSharper disable once FunctionComplexityOverflow
      public bool Aggregate(PerfStats input)
      {
         // Check dimensions
         if (m_latencyBucketsVect.Length != input.LatencyBuckets.Length ||
             m_latencyGranularityFactor != input.LatencyGranularity)
         {
            // Mismatch in latency dimensions
            return false;
         }

         // Check whether this is the earliest receive start time
         if (m_receiveStartTime > input.StartTime || m_receiveStartTime == DateTime.MinValue)
         {
            if (input.StartTime != DateTime.MinValue)
            {
               m_receiveStartTime = input.StartTime;
            }
         }
         // Check for latest receive end time
         if (m_receiveEndTime < input.EndTime)
         {
            m_receiveEndTime = input.EndTime;
         }

         // Combine stats and counters
         for (int stat = 0; stat < (int)StatType.NumStatTypes; stat++)
         {
            // Counters are summed index by index through GetStat.
            m_stats[stat] += input.GetStat((StatType)stat);
         }

         // The raw minimum, since MinLatencyInMicroseconds reports 0 for an input without samples.
         if (input.m_minLatency < m_minLatency)
         {
            m_minLatency = input.m_minLatency;
         }

         if (input.MaxLatencyInMicroseconds > m_maxLatency)
         {
            m_maxLatency = input.MaxLatencyInMicroseconds;
         }

         // The property reports 0 for an input never updated, which compares as an ordinary value
         // here.
         if (input.PsmMaxCyclesBehind > m_psmMaxCyclesBehind)
         {
            m_psmMaxCyclesBehind = input.PsmMaxCyclesBehind;
         }

         m_totalLatency += input.TotalLatencyInMicroseconds;
         var latencyVect = input.LatencyBuckets;
         // latency dimensions already checked
         for (int bucket = 0; bucket < m_latencyBucketsVect.Length; bucket++)
         {
            m_latencyBucketsVect[bucket] += latencyVect[bucket];
         }

         // Combine out-of-order data
         foreach (long streamId in input.OooData.Keys)
         {
            // Stream ids are narrowed to int before lookup, as in the other per-stream loops.
            int id = (int)streamId;
            if (!OooData.ContainsKey(id))
            {
               // This is a new stream that did not exist before, so just place it in the map directly
               OooData.Add(id, new SingleStreamOrderCheckingData());
            }
            OooData[id].Aggregate(input.OooData[id]);
         }
         // Append the order memory of the aggregated stats
         m_orderMemory.AddRange(input.OrderMemory);

         foreach (long id in input.CidStats.Keys)
         {
            int cid = (int)id;
            if (!m_cidStats.ContainsKey(cid))
            {
               m_cidStats[cid] = 0;
            }
            m_cidStats[cid] += input.CidStats[cid];
         }

         foreach (string demuxId in input.DemuxStats.Keys)
         {
            if (!m_demuxStats.ContainsKey(demuxId))
            {
               m_demuxStats[demuxId] = 0;
            }
            m_demuxStats[demuxId] += input.DemuxStats[demuxId];
         }

         return true;
      }

      /// <summary>
      /// Events per second over the receive window; for latency the window starts after warm-up.
      /// For example, 50000 counted over 10 s gives 5000. A window that is empty or reversed gives
      /// 0.
      /// </summary>
      public double GetThruPut(StatType type)
      {
         double ret;
         DateTime startTime = m_receiveStartTime;
         if (type == StatType.NumLatencyMsgs)
         {
            // Throw out warmup for latency thruput calculation
            startTime = m_receiveStartTime + m_latencyWarmUpSecs;
         }
         if (startTime >= m_receiveEndTime)
         {
            ret = 0;
         }
         else
         {
            TimeSpan runDuration = m_receiveEndTime - startTime;
            ret = m_stats[(int)type] / runDuration.TotalSeconds;
         }
         return ret;
      }

      public long GetPercentileLatencyInMicroseconds(double percentile)
      {
         // The target sample count, e.g. 1000 samples at percentile 99 gives 990.
         long percentileIndex = (long)(m_stats[(int)StatType.NumLatencyMsgs] * percentile / 100.0);
         long latencyCount = 0;
         double latencyVal = 0;
         double bucketSize = LatencyBucketSizeInMicroseconds;
         double currentLatencyValue = bucketSize;
         for (int bucket = 0; bucket < m_latencyBucketsVect.Length; bucket++)
         {
            if (m_latencyBucketsVect[bucket] > 0)
            {
               latencyCount += m_latencyBucketsVect[bucket];
               // The first bucket whose running count reaches the target yields its upper edge,
               // (bucket+1) times the bucket size. If the target is reached only in the last,
               // overflow bucket, or there are no samples, the result stays 0.
               if ((latencyCount >= percentileIndex) && (bucket != m_latencyBucketsVect.Length - 1))
               {
                  latencyVal = currentLatencyValue;
                  break;
               }
            }
            currentLatencyValue += bucketSize;
         }

         return (long)latencyVal;
      }

      /// <summary>
      /// Each histogram sample is taken at its bucket's upper edge, measured against the exact
      /// integer average. With no samples both sum and count are zero, so the double division gives
      /// NaN.
      /// </summary>
      public double GetStandardDeviationInMicroseconds()
      {
         long numLatencyMsgs = GetStat(StatType.NumLatencyMsgs);
         double var = 0;
         double bucketSize = LatencyBucketSizeInMicroseconds;
         double currentLatencyValue = bucketSize;
         double avgLatency = AverageLatencyInMicroseconds;

         for (int bucket = 0; bucket < m_latencyBucketsVect.Length; bucket++)
         {
            if (m_latencyBucketsVect[bucket] > 0)
            {
               double diff = currentLatencyValue - avgLatency;
               double diffSq = (diff * diff);
               var += (diffSq * m_latencyBucketsVect[bucket]);
            }
            currentLatencyValue += bucketSize;
         }

         return Math.Sqrt(var / numLatencyMsgs);
      }

      public long GetStat(StatType type)
      {
         return m_stats[(int)type];
      }

      public void Commit()
      {
         // Commits every stream's position. Keys are narrowed to int for the lookup.
         foreach (var id in OooData.Keys)
         {
            int stream = (int)id;
            OooData[stream].Commit();
         }
      }

      /// <summary>
      /// Rewinds every stream to its last committed position. Keys are narrowed to int for the
      /// lookup.
      /// </summary>
      public void Rollback()
      {
         foreach (long id in OooData.Keys)
         {
            int stream = (int)id;
            OooData[stream].Rollback();
         }
      }

      /// <summary>
      /// One line per non-empty bucket with its index and count. The LAT column shows the bucket
      /// width, which is the same on every line.
      /// </summary>
      public override string ToString()
      {
         StringBuilder stats = new StringBuilder();
         for (int bucket = 0; bucket < m_latencyBucketsVect.Length; bucket++)
         {
            if (m_latencyBucketsVect[bucket] > 0)
            {
               stats.AppendFormat(" BI: {0,8}", bucket);
               stats.AppendFormat(" LAT: {0,16}", LatencyBucketSizeInMicroseconds);
               stats.AppendFormat(" NUM: {0,8} \n", m_latencyBucketsVect[bucket]);
            }
         }
         return stats.ToString();
      }

      /// <summary>
      /// E.g. at a frequency of 10,000,000 ticks per second, 2500 ticks give 2500 * 1e6 / 1e7 = 250
      /// µs.
      /// </summary>
      public double TotalMicroSeconds(long ticks)
      {
         return ticks * (double)m_toMicroseconds / m_frequency;
      }
   }
}
