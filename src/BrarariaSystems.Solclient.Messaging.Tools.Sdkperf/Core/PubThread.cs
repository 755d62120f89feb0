using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    /// <summary>
    /// Concrete class for message publishing
    /// </summary>
    class PubThread : BasicThread
    {
        #region Logger
        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();
        #endregion Logger

        // Private Members
        private PublishProperties m_publishProps;
        private StatsProperties m_statsProps;
        private List<MsgProperties> m_msgs;
        private Int64 m_numMsgsToPublish;
        private int m_producerIndex;
        private PerfStats m_txStats;
        private List<String> m_partitionKeyList;
        private List<MessageObjectType> m_messageObjTypeList;
        private int m_partitionKeyIndex;
        private int m_messageObjTypeIndex;

        public PerfStats TxStats
        {
            get
            {
                return m_txStats;
            }
        }

        // Public Members
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="client"></param>
        public PubThread(CscsmpClient client, int producerIndex)
            : base(client)
        {
            m_producerIndex = producerIndex;

            int minLatencyUs = 0;
            int maxLatencyUs = 0;
            double avgLatencyUs = 0.0;
            m_partitionKeyIndex = 0;
            m_messageObjTypeIndex = 0;

            // Create the txStats
            m_txStats = new PerfStats(m_client.IdStr, minLatencyUs, maxLatencyUs, avgLatencyUs, HighResolutionCounter.Frequency);
        }



        /// <summary>
        /// Must be called before Run. Messages, partition keys and object types are copied so that
        /// each thread cycles its own indexes and tags without affecting other publisher threads.
        /// </summary>
        public void ConfigurePublish(List<MsgProperties> msgsToPublish, PublishProperties publishProps, StatsProperties statsCust, Int64 numMsgsToPublish, string transactedSessionName)
        {
            // msgsToPublish contains a few contexts that need to be synchronized across any pub threads.
            m_msgs = new List<MsgProperties>();
            foreach (MsgProperties p in msgsToPublish)
            {
                m_msgs.Add((MsgProperties)p.Clone());
            }
             m_partitionKeyList = new List<string>(); //Create deep copy of partitionKey
            m_partitionKeyList.AddRange(publishProps.PartitionKeyList);

            m_messageObjTypeList = new List<MessageObjectType>();
            m_messageObjTypeList.AddRange(publishProps.MessageObjectTypeList);
            m_publishProps = (PublishProperties)publishProps.Clone();
            m_statsProps = (StatsProperties)statsCust.Clone();
            m_numMsgsToPublish = numMsgsToPublish;
            m_xaSize = m_publishProps.ADTransactionSize;
            m_xaRollbackInterval = m_publishProps.ADTransactionRollbackInterval;
            m_skipFinalCommit = m_publishProps.SkipFinalCommit;

            // The original statsCust is handed to the client, not the clone kept in m_statsProps.
            m_client.TxStatsProps = statsCust;

            m_client.AsyncExceptionOccured = false;

            // Reset pub msg
            m_client.ResetMsg(m_producerIndex);

            // update the publish props
            m_client.UpdatePublishProps(m_publishProps, m_producerIndex, transactedSessionName);

            m_donePublishing = false;

            // Clear stats
            m_txStats.ResetStats();
        }

        public override void Reset()
        {
            // reset all counters, and anything else that
            // should be reset prior to re-using this bench thread.
            base.Reset();

            m_txStats.ResetStats();
        }

        public void Run()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: running pub thread", m_client.IdStr);
            }

            int throttle_interval_threshold = 1000;

            // Set the interval from message rate
            Int64 iIntervalTicks = 0;
            if (m_publishProps.MsgRate != 0)
            {
                // One tick is 100 ns, so 1E7 ticks per second divided by the rate gives the
                // spacing per message; 500 msgs/s gives 20000 ticks (2 ms). Integer division
                // truncates, so rates above 1E7 give a zero interval.
                iIntervalTicks = (Int64)((Int64)1E7 / m_publishProps.MsgRate);
            }

            // Save the burst start time
            DateTime sessionStartTime = DateTime.UtcNow;

            // Set the waitThreshold
            TimeSpan waitThreshold = TimeSpan.Zero;

            // Set the waitMore (the pause between bursts)
            TimeSpan waitMore = TimeSpan.Zero;

            // Create a timespan object from intervalTicks for use with delays/waiting functions
            TimeSpan iInterval = TimeSpan.FromTicks(iIntervalTicks);

            // Set the deltaTs
            TimeSpan deltaTs = TimeSpan.Zero;

            // Initialize catchupThreshold to 200 milliseconds as TimeSpan
            TimeSpan catchupThreshold = TimeSpan.FromMilliseconds(200);

            string[] list = m_client.ClientProps.ExtraPropsList;
            String key = "";
            key = CliOptions.BRARARIA_SDKPERF_MTR_CATCHUP_NS;
            if (CommonUtils.EplKeyIsPresent(list, key))
            {
                // The option value is in nanoseconds and is divided by 1E6 to get milliseconds;
                // 50000000 ns becomes 50 ms.
                catchupThreshold = TimeSpan.FromMilliseconds(double.Parse(CommonUtils.EplGetValue(list, key)) / 1E6);
            }

            // Save the maxRate flag
            bool bMaxRate = m_publishProps.MsgRateIsMax;

            TimeSpan currDiff = TimeSpan.Zero;

            // Time to wait until before the next message
            DateTime waitUntilTime = DateTime.MinValue;

            // Initialize the message number
            Int64 msgNumber = 0;

            // Keep a count of committed transactions
            Int64 iNumTransactions = 0;

            // The last msg id that an ack should have been received for
            Int64 iLastAckedMsgId = -1;

            // Save the order offset
            int orderOffset = m_publishProps.OrderOffset;

            // Save the number of msgs to publish
            int iNumMsgsToPublish = m_msgs.Count;

            // Save the current state of the ToolData option. If true, sdkperf
            // adds a ToolData tag to the metadata field of published and received messages.
            // This helps to identify any message loss or duplication after an ADPublish
            // or replay.
            bool bWantToolData = m_statsProps.WantToolData;

            // Set burst flag
            bool bBurstSend = false;

            // handleResends logic
            string httpContEncoding = m_publishProps.HttpContentEncoding;
            string httpContType = m_publishProps.HttpContentType;
            // A configured value of zero or less falls back to 3 attempts. The loop below makes at
            // most this many attempts per message and stops at the first success.
            int handlesResend = m_client.ClientProps.MaxResends > 0 ? m_client.ClientProps.MaxResends : 3; //3 is default solcache resend count
            bool handleResendAttempt = false;
            int throttleCheckInterval = 10;

            m_shutdownFlag = false;

            if (m_publishProps.BurstDuration > 0 && m_publishProps.InterBurstDuration > 0)
            {
                waitThreshold = TimeSpan.FromSeconds(m_publishProps.BurstDuration);
                waitMore = TimeSpan.FromSeconds(m_publishProps.InterBurstDuration);

                // Set burst flag
                bBurstSend = true;
            }

            try
            {
                m_client.Connect();
            }
            catch (Exception ex)
            {
                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat("CLIENT {0}: Error received while connecting channel. Cause: {1}\n", m_client.IdStr, ex);
                logger.Error(messageBuilder.ToString());
                Console.Write("\n\n{0}\n\n", messageBuilder.ToString());
                // A failed connect still falls through to the timing and loop setup, but the
                // shutdown flag keeps the message loop from running, so only the final commit step
                // and end-time bookkeeping happen.
                m_shutdownFlag = true;
            }

            // Set start time
            m_startTime = DateTime.UtcNow;

            // Set interval start time
            DateTime intervalStartTime = m_startTime;

            // Initialize some loop variables
            Int64 passCatchup = 0;
            m_isPublishing = true;
            bool smooth = m_client.ClientProps.SmoothPubCalcLat;
            bool burstDelay = false;
            double msgRate = m_publishProps.MsgRate;
            bool bStopOnAsyncError = m_client.ClientProps.StopOnError;
            int iSendMultiple = m_publishProps.SendMultiple;
            List<MsgProperties> sendVector = new List<MsgProperties>();
            long vectorThreshold = 0;
            if (m_publishProps.MsgRate != 0)
                vectorThreshold = (long) ( HighResolutionCounter.Frequency / m_publishProps.MsgRate);
            long now1 = 0;
            long now2 = 0;

            now1 = HighResolutionCounter.GetTickCount();
            bool doWaitForpublisherReconnect = m_client.ClientProps.WantReplicationReconnect;
            try 
            { 
                // The post-increment makes msgNumber 1-based inside the body; the loop ends after
                // m_numMsgsToPublish iterations unless msgNumber is moved back by a reconnect or a
                // failed commit.
                while ((msgNumber++ < m_numMsgsToPublish && false == m_shutdownFlag))                
                {
                    // Replication Reconnect Logic - wait for reconnect
                    if (doWaitForpublisherReconnect == true)
                    {
                        while (m_client.ClientState != CscsmpClient.ClientStateType.Connected && m_shutdownFlag == false)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        if (m_client.ReplicationReconnecting)
                        {
                            // reset msgNumber so republish is sent after the reconnect
                            msgNumber = m_client.LastAckedMsgId + 1L;
                            m_client.ReplicationReconnecting = false;
                            logger.Warn("CLIENT {0}: Reconnected following replication switchover.  Republishing msgIds: {1} - {2}", m_client.IdStr, msgNumber, iLastAckedMsgId);
                        }
                    }// Replication logic

                    if (smooth && m_publishProps.MsgRate != 0)
                    {
                        // Advances the target by exactly one interval in counter units rather than
                        // reading the clock, so the schedule does not drift; if the loop falls
                        // behind, the target stays in the past and messages go out back to back
                        // until it catches up.
                        now1 += vectorThreshold;
                        now2 = HighResolutionCounter.GetTickCount();
                        if (now1 < now2)
                        {
                            m_txStats.IncStat(PerfStats.StatType.PsmNumTimesBehind);
                            m_txStats.UpdatePsmMaxCyclesBehind(now2 - now1);
                        }
                        // Busy-waits on the high resolution counter instead of sleeping, trading a
                        // full CPU core for sub-millisecond spacing.
                        while (now1 > now2)
                        {
                            now2 = HighResolutionCounter.GetTickCount();
                        }
                        passCatchup = now1;
                    }
                    else
                    {

                        // Burst support -- if enabled, factor in inter-burst spacing
                        if (bBurstSend == true)
                        {
                            if (DateTime.UtcNow.Ticks - sessionStartTime.Ticks >= waitThreshold.Ticks)
                            {
                                Thread.Sleep(waitMore);

                                // reset interval counters
                                intervalStartTime = DateTime.UtcNow - TimeSpan.FromMilliseconds(iInterval.TotalMilliseconds * msgNumber);

                                // Set the burst flag
                                burstDelay = true;
                            }
                        }

                        // Above 1000 msgs/s the wait target is only recomputed every
                        // throttleCheckInterval (10) messages, so the other nine are sent without
                        // waiting and the rate holds on average.
                        if (msgRate > throttle_interval_threshold)
                        {
                            if ((msgNumber % throttleCheckInterval) == 0)
                            {

                                // Target offset from the interval start for this message; at 20000
                                // ticks (2 ms) per message, message 50 is due 100 ms after
                                // intervalStartTime.
                                currDiff = TimeSpan.FromMilliseconds(iInterval.TotalMilliseconds * msgNumber);

                                waitUntilTime = intervalStartTime + currDiff;

                                deltaTs = _WaitUntil(waitUntilTime);
                            }
                        }
                        else
                        {

                            // Set the current difference
                            currDiff = TimeSpan.FromMilliseconds(iInterval.TotalMilliseconds * msgNumber);

                            // Set the wait time - we offset the intervalStartTime by the current difference
                            waitUntilTime = intervalStartTime + currDiff;

                            deltaTs = _WaitUntil(waitUntilTime);
                        }

                        // Adjust the intervalStartTime at runtime if catchup threshold is exceeded and we are in max run mode
                        if (bMaxRate && (deltaTs + catchupThreshold < TimeSpan.Zero))
                        {
                            intervalStartTime = DateTime.UtcNow - TimeSpan.FromMilliseconds(iInterval.TotalMilliseconds * msgNumber);
                        }
                    }

                    // Set the message content
                    int idx = (int)((msgNumber - 1) % iNumMsgsToPublish);

                    // Add ToolData
                    if (bWantToolData == true)
                    {
                        Int64 transactionSeqNumber = -1;
                        int tranMsgIndex = -1;
                        int txnSize = -1;
                        if (m_xaSize > 0)
                        {
                            transactionSeqNumber = iNumTransactions + 1;
                            // Gives the 1-based position of the message inside its transaction;
                            // with a transaction size of 4, msgNumbers 1..8 give 1,2,3,4,1,2,3,4.
                            tranMsgIndex = (int)((msgNumber - 1) % m_xaSize + 1);
                            txnSize = (int) m_xaSize;
                        }
                        // UpdateToolData changes the m_msgs 
                        m_client.UpdateToolData(m_msgs[idx], msgNumber, passCatchup, transactionSeqNumber, tranMsgIndex, txnSize);

                        // if the msgs was previously published, but not acked
                        // resent it and mark it as a retransmit
                        if (msgNumber <= iLastAckedMsgId)
                        {
                            m_msgs[idx].ToolData.Republished = true;
                        }
                    }

                    // Add Ad force ack
                    if (m_publishProps.ADAckImmediatelyInterval > 0)
                    {
                        // if our current msgNumber is an "ackImmediately" msg as dictated by the user, turn on the ADAckImmediately flag
                        if ((msgNumber % m_publishProps.ADAckImmediatelyInterval) == 0)
                        {
                            m_msgs[idx].ADAckImmediately = true;
                        }
                        else
                        {
                            m_msgs[idx].ADAckImmediately = false;
                        }
                    }

                    // Publish partition key
                    if (m_partitionKeyList != null && m_partitionKeyList.Count > 0)
                    {
                        // Keys rotate independently of message index, so with 2 keys and 3
                        // messages the same message gets different keys on successive cycles.
                        m_msgs[idx].PartitionKey = m_partitionKeyList.ElementAt(m_partitionKeyIndex % m_partitionKeyList.Count);
                        m_partitionKeyIndex++;
                    }

                    // Publish message object type
                    if (m_messageObjTypeList != null && m_messageObjTypeList.Count > 0)
                    {
                        m_msgs[idx].MessageObjectType = m_messageObjTypeList.ElementAt(m_messageObjTypeIndex % m_messageObjTypeList.Count);
                        m_messageObjTypeIndex++;
                    }

                    // Set the HTTP content encoding
                    if (httpContEncoding != null && httpContEncoding.Length > 0)
                    {
                        m_msgs[idx].HttpContentEncoding = httpContEncoding;
                    }

                    // Set the HTTP content type
                    if (httpContType != null && httpContType.Length > 0)
                    {
                        m_msgs[idx].HttpContentType = httpContType;
                    }

                    // Attempt Publish with retries on error
                    handleResendAttempt = false;
                    for (int cur_retries = 0; cur_retries < handlesResend && m_shutdownFlag == false && handleResendAttempt == false; ++cur_retries)
                    {
                        try
                        {
                            // Start the delta timer
                            if (burstDelay == true)
                            {
                                // Reset the session start time
                                burstDelay = false;
                                sessionStartTime = DateTime.UtcNow;
                            }

                            // React to publish failures if -eel is set
                            if (bStopOnAsyncError && (m_client.AsyncExceptionOccured == true))
                            {
                                StringBuilder messageBuilder = new StringBuilder();
                                messageBuilder.AppendFormat("CLIENT {0}: Async exception occured.  Aborting publish of message.", m_client.IdStr);
                                logger.Error(messageBuilder.ToString());
                                StopPublish();
                                // continue in a for loop runs the increment and re-checks the
                                // condition; StopPublish is expected to set the shutdown flag, and
                                // that ends the retry loop.
                                continue;
                            }

                            // Send Vector - Send multiple messages
                            else if (iSendMultiple > 0)
                            {
                                sendVector.Add(m_msgs[idx]);
                                // The vector is emptied whenever it reaches iSendMultiple, so this
                                // branch is reached only if a previous send failed after messages
                                // were added and the vector was not cleared.
                                if (sendVector.Count > iSendMultiple)
                                {
                                    logger.Error("CLIENT " + m_client.IdStr + ": Send vector too large: " + sendVector.Count.ToString());
                                    StopPublish();
                                }
                                // send bundled messages when full or last message
                                else if (sendVector.Count == iSendMultiple || msgNumber == m_numMsgsToPublish)
                                {
                                    m_client.publishSendMultiple(sendVector, m_producerIndex);
                                    sendVector = new List<MsgProperties>();
                                }
                            }
                            else
                            {
                                // Send Single Message
                                m_client.PublishMsg(m_msgs[idx], m_producerIndex);
                            }

                            // Message successfully sent, no more retries
                            handleResendAttempt = true;

                            // Keep track of the last sequenced msgId that an ack should have been recieved for
                            if (msgNumber > iLastAckedMsgId)
                            {
                                iLastAckedMsgId = msgNumber;
                            }

                            // Transacted message, should we commit?
                            if (m_xaSize > 0 && (msgNumber % m_xaSize == 0))
                            {
                                iNumTransactions += 1;
                                bool doRollback = false;
                                if (m_xaRollbackInterval > 0 && (iNumTransactions % m_xaRollbackInterval == 0))
                                {
                                    doRollback = true;
                                }
                                else
                                {
                                    doRollback = false;
                                }

                                try
                                {
                                    m_client.CommitTransactionOnCurrPub(m_producerIndex, doRollback);
                                }
                                catch (Exception ex)
                                {
                                    // set back the count of committed transactions
                                    // and reset the sequence number
                                    iNumTransactions -= 1;
                                    // Moves msgNumber back one whole transaction so the loop
                                    // publishes those messages again, and iNumTransactions is
                                    // decremented so the failed commit does not count.
                                    msgNumber -= m_xaSize;
                                    logger.Warn("CLIENT {0}: Error received while committing. Cause: {1}\n", m_client.IdStr, ex);
                                }
                            }
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug("CLIENT {0}: Sent msg id {1} successfully", m_client.IdStr, msgNumber);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Assume the connection has failed due to one of the following:
                            // (1) A connectivity error
                            // (2) A reconnect (e.g. failover) event has occured, but before the
                            // associated reconnect event has been passed to the application's event
                            // handler. More detail can best be obtained by the underling Logging
                            // output as this blocking exception does not provide an error code or
                            // subCode.
                            StringBuilder messageBuilder = new StringBuilder();
                            messageBuilder.AppendFormat("CLIENT {0}: Cannot publish XML message due to: {1}", m_client.IdStr, ex);
                            SDKErrorInfo lastInfo = ContextFactory.Instance.GetLastSDKErrorInfo();
                            messageBuilder.AppendFormat(" ErrorInfo: RC: {0}, SC: {1}, Info: {2}", lastInfo.ResponseCode, lastInfo.SubCode, lastInfo.ErrorStr);
                            logger.Error(messageBuilder.ToString());
                            // just stop if no reconnect
                            if (bStopOnAsyncError)
                            {
                                logger.Error(messageBuilder.ToString());
                                Console.Write("\n\n{0}\n\n", messageBuilder.ToString());
                                StopPublish();
                            }
                            else
                            {
                                logger.Warn(messageBuilder.ToString());
                                // Blocks until the client reports it is connected again, or
                                // shutdown is requested, and then retries the same message with
                                // the next attempt.
                                while (!m_client.IsConnected && m_shutdownFlag == false)
                                {
                                    Thread.Sleep(1000);
                                }
                                logger.Warn("CLIENT {0}: Publishing resuming following reconnect.", m_client.IdStr);
                            }
                        }
                    }//handle resends

                    if (handleResendAttempt == false && m_shutdownFlag == false)
                    {
                        logger.Warn("CLIENT {0}: Unable to successfully publish message number {1}. Retries exhausted. Moving on to next message.", m_client.IdStr, msgNumber);
                    }
                } // end message loop

                // Should we commit the final transaction?
                if ((m_xaSize > 0) && (false == m_skipFinalCommit))
                {
                    iNumTransactions += 1;
                    bool doRollback = false;
                    if (m_xaRollbackInterval > 0 && (iNumTransactions % m_xaRollbackInterval == 0))
                    {
                        doRollback = true;
                    }
                    else
                    {
                        doRollback = false;
                    }
                    try
                    {
                        m_client.CommitTransactionOnCurrPub(m_producerIndex, doRollback);
                    }
                    catch (Exception ex)
                    {
                        iNumTransactions -= 1;
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.AppendFormat("CLIENT {0}: Error received while committing. Cause: {1}\n", m_client.IdStr, ex);
                        logger.Error(messageBuilder.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat("CLIENT {0}: Error received while publishing. Cause: {1}\n", m_client.IdStr, ex);
                logger.Error(messageBuilder.ToString());
                Console.Write("\n\n{0}\n\n", messageBuilder.ToString());
            }

            // Set end time
            m_endTime = DateTime.UtcNow;

            // Set even when the loop ended early on error or shutdown, so the recorded times cover
            // the whole attempt.
            m_lastPubTime = m_endTime;

            m_isPublishing = false;
            m_donePublishing = true;
            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: pub thread stopped", m_client.IdStr);
            }

        }
    }
}
