/*
 * Sends cache requests at a fixed rate, one topic per request, cycling through the configured
 * topics. ConfigurePublish must run first to store the properties and clear the done flag. Run
 * then connects, paces each request against an absolute schedule measured from the start time, and
 * calls the client's CacheRequest. A failed request either stops the run or waits up to a minute
 * for reconnection, depending on the client's StopOnError setting. IsPublishing is true while Run
 * is active, IsDone turns true when it returns, and StopPublish ends the loop early.
 */
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    using BrarariaSystems.Solclient.Messaging.Cache;

    /// <summary>
    /// Class used to publish cache requests at a rate.
    /// </summary>
    class CacheThread : BasicThread
    {
        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

        private BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.CacheProperties m_cacheProps;

        public CacheThread(CscsmpClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Configure publishing properties for an API impl instance.
        /// </summary>
        public void ConfigurePublish(BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.CacheProperties cacheProps)
        {
            // Run reads all of its settings from the object stored here, so this must be called
            // before Run; clearing the done flag keeps IsDone false until the next run finishes.
            m_cacheProps = (BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.CacheProperties)cacheProps.Clone();
            m_donePublishing = false;
        }

        /// <summary>
        /// Publish cache requests on topics with Brararia API.
        /// </summary>
        public void Run()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: running cache request thread", m_client.IdStr);
            }

            // Rates above this many requests per second are paced in groups of multiPubSize rather
            // than one at a time.
            int milliSecBarrier = 1000;
            // One tick is 100 ns, so 1e7 ticks make one second and deltaTime is the gap between
            // requests; e.g. a rate of 500 gives 20,000 ticks, or 2 ms.
            TimeSpan deltaTime = TimeSpan.FromTicks((long)(1.0e7 / m_cacheProps.MsgRate));
            TimeSpan nextDeltaTime = TimeSpan.Zero;
            DateTime nextTime = DateTime.MinValue;
            long msgCount = 0;
            int multiPubSize = 10;

            m_shutdownFlag = false;

            string[] topic_array = m_cacheProps.TopicsList;
            // An empty topic list sets the stop flag, so the request loop never starts; this also
            // keeps the topic-index modulo from dividing by zero.
            if (topic_array.Length == 0)
            {
                logger.Error("CLIENT {0}: Error!!!  Must specify some publish topics for cache request at rate.", m_client.IdStr);
                m_shutdownFlag = true;
            }

            // Connect and publish
            try
            {
                m_client.Connect();
            }
            catch (Exception e)
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat("CLIENT {0}: Error received while connecting channel. Cause: {1}\n", m_client.IdStr, e);

                logger.Error(info.ToString());
                Console.Write("\n\n{0}\n\n", info.ToString());

                // A failed connect still falls through to set the times and the publishing flag,
                // but the set stop flag skips the request loop.
                m_shutdownFlag = true;
            }
            // Every send time is measured from this fixed start rather than from the previous
            // send, so sleep overshoot does not pile up over the run.
            m_startTime = DateTime.UtcNow;
            DateTime firstTime = m_startTime;

            m_isPublishing = true;

            long numMsgs = m_cacheProps.NumMsgs;
            double msgRate = m_cacheProps.MsgRate;

            List<string> cacheTopic = new List<string>();

            long minSeq = m_cacheProps.CacheReqMinSeq;
            long maxSeq = m_cacheProps.CacheReqMaxSeq;
            // allMsgs isn't a valid option on a cache request, must always be false
            bool allMsgs = false;
            // Live data action - how to process cache response vs. live publisher data, if any
            CacheLiveDataAction liveDataAction = m_cacheProps.LiveDataAction;
            // Wait for cache confirms - default yes
            bool waitForConfirm = m_cacheProps.WaitForConfirm;

            try
            {
                // msgCount is incremented in the test, so inside the body it runs from 1 to
                // numMsgs; the loop sends exactly numMsgs requests unless stopped, and none when
                // numMsgs is 0 or less.
                while ((msgCount++ < numMsgs) && !m_shutdownFlag)
                {
                    //Ensure the rate isn't far far above thread sleep limit
                    if (msgRate > milliSecBarrier)
                    {
                        // Only every tenth request waits, so requests go out in bursts of ten;
                        // e.g. at 5000 per second deltaTime is 0.2 ms, request 10 waits until 2 ms
                        // after the start and request 20 until 4 ms.
                        if ((msgCount % multiPubSize) == 0)
                        {
                            nextDeltaTime = TimeSpan.FromMilliseconds(deltaTime.TotalMilliseconds * msgCount);
                            nextTime = firstTime + nextDeltaTime;
                            _WaitUntil(nextTime);
                        }
                    }
                    else
                    {
                        // Request n waits until firstTime + n × deltaTime; if that time has
                        // already passed, _WaitUntil returns at once.
                        nextDeltaTime = TimeSpan.FromMilliseconds(deltaTime.TotalMilliseconds * msgCount);
                        nextTime = firstTime + nextDeltaTime;
                        _WaitUntil(nextTime);
                    }

                    // Create a message for sending
                    int topicIdx = (int)((msgCount - 1) % topic_array.Length);
                    try
                    {
                        // The list is reused and holds exactly one topic per request; the index
                        // (msgCount - 1) modulo the topic count cycles, e.g. with three topics
                        // requests 1 to 4 use topics 0, 1, 2, 0.
                        cacheTopic.Clear();
                        cacheTopic.Add(topic_array[topicIdx]);

                        // Publish
                        m_client.CacheRequest(cacheTopic, allMsgs, liveDataAction, waitForConfirm, minSeq, maxSeq);
                    }
                    catch (Exception e)
                    {
                        StringBuilder info = new StringBuilder();
                        info.AppendFormat("CLIENT {0}: Cannot publish cache request due to: {1}",
                            m_client.IdStr,
                            e);
                        // The last SDK error's response code, subcode and text are appended to the
                        // exception text for the log and the console.
                        SDKErrorInfo sdkInfo = ContextFactory.Instance.GetLastSDKErrorInfo();
                        info.AppendFormat(" ErrorInfo: RC: {0}, SC: {1}, Info: {2}",
                            sdkInfo.ResponseCode,
                            sdkInfo.SubCode,
                            sdkInfo.ErrorStr);
                        logger.Error(info.ToString());
                        Console.Write("\n\n{0}\n\n", info.ToString());

                        // The failed request is not retried on either path, because msgCount has
                        // already moved past it.
                        if (m_client.ClientProps.StopOnError)
                        {
                            // Stop testing on error
                            logger.Error(info.ToString());
                            Console.Write("\n\n{0}\n\n", info.ToString());
                            StopPublish();
                        }
                        else
                        {
                            // Keep testing if able to resolve this error
                            logger.Warn(info.ToString());

                            // Polls IsConnected once a second for up to 60 seconds; if still
                            // disconnected after that the run stops, otherwise the loop goes on
                            // with the next request.
                            int waitCount = 60;  // One minute
                            while (!m_client.IsConnected && (waitCount != 0))
                            {
                                System.Threading.Thread.Sleep(1000);
                                --waitCount;
                            }

                            if (!m_client.IsConnected)
                            {
                                // Timeout: did not reconnect - giving up
                                StringBuilder reconnectInfo = new StringBuilder();
                                reconnectInfo.AppendFormat("CLIENT {0}: Channel failed to return to up state.\n", m_client.IdStr);

                                logger.Error(reconnectInfo.ToString());
                                Console.Write("\n\n{0}\n\n", reconnectInfo.ToString());

                                StopPublish();
                            }
                            else
                            {
                                // Successful reconnection - continue flagging publish
                                logger.Warn("CLIENT {0}: Cache requesting resuming following reconnect.", m_client.IdStr);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes the per-request handler ends the loop, but the
                // end-of-run bookkeeping below still runs.
                StringBuilder info = new StringBuilder();
                info.AppendFormat("CLIENT {0}: Error received while cache requesting. Cause: {1}\n", m_client.IdStr, e);

                logger.Error(info.ToString());
                Console.Write("\n\n{0}\n\n", info.ToString());
            }

            // Reached on every exit path; IsPublishing is cleared before IsDone turns true.
            m_endTime = DateTime.UtcNow;
            m_isPublishing = false;
            m_donePublishing = true;

            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: cache request thread stopped", m_client.IdStr);
            }

        }
    }
}
