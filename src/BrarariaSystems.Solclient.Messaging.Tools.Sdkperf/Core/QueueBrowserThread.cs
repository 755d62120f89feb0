/*
 * Browses one or more queues through the client without consuming them, hands every browsed
 * message to the client, and can remove some of them from the queue. Configure must be called
 * before Run. Run validates the queue list, connects, builds one browser per queue, and polls the
 * browsers in turn until StopPublish sets the stop flag or an exception ends the loop. Removal
 * happens either inline for every Nth message, counted across all queues, or in batches from a
 * buffer, which is allowed only with a single queue. On exit, buffered messages and browsers are
 * disposed and the done flag is raised.
 */
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    class QueueBrowserThread : BasicThread
    {
        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

        private BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.QueueBrowserProperties m_browserProps;

        public QueueBrowserThread(CscsmpClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Configure browsing properties for an API impl instance.
        /// </summary>
        public void Configure(BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.QueueBrowserProperties queueProps)
        {
            // Run reads its settings from the object stored here; clearing the done flag keeps
            // IsDone false until the next run ends.
            m_browserProps = (BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config.QueueBrowserProperties)queueProps.Clone();
            m_donePublishing = false;
        }

        /// <summary>
        /// Browse a queue with Brararia API.
        /// </summary>
        public void Run()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: running queue browser thread", m_client.IdStr);
            }

            m_shutdownFlag = false;

            string[] queue_array = m_browserProps.QueuesList;
            // A missing or empty queue list sets the stop flag, so the browse loop never starts.
            if ((queue_array == null) || (queue_array.Length == 0))
            {
                logger.Error("CLIENT {0}: Error!!!  Must specify some queues for browsing.", m_client.IdStr);
                m_shutdownFlag = true;
            }

            // Connect
            try
            {
                m_client.Connect();
            }
            catch (Exception e)
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat("CLIENT {0}: Error received while connecting channel. Cause: {1}\n", m_client.IdStr, e);

                logger.Error(info.ToString());
                // A failed connect still sets the start time and the publishing flag below, but
                // the stop flag keeps the browse loop from running.
                m_shutdownFlag = true;
            }

            // Browse
            m_startTime = DateTime.UtcNow;
            m_isPublishing = true;

            int deleteFrequency = m_browserProps.DeleteFrequency;
            long deleteCount = 0;

            List<IMessage> deleteBuffer = new List<IMessage>();
            bool isBufferingMsgs = false;
            int deleteBufSize = m_browserProps.DeleteBufSize;

            // A positive buffer size switches from removing messages as they arrive to removing
            // them in batches once the buffer fills.
            if (m_browserProps.DeleteBufSize > 0)
            {
                isBufferingMsgs = true;
            }
            // Batch removal always goes through the first browser, so buffering with more than one
            // queue stops the run.
            if (isBufferingMsgs && (queue_array != null) && (queue_array.Length > 1))
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat("CLIENT {0}: Must use single queue browser when buffering messages", m_client.IdStr);

                logger.Error(info.ToString());
                m_shutdownFlag = true;
            }
            List<IBrowser> browsers = new List<IBrowser>();
            BrowserProperties browserProps = new BrowserProperties();
            // A value of -1 leaves the BrowserProperties setting untouched; an empty selector
            // likewise sets none.
            if (m_browserProps.FlowReconnectAttempts != -1)
            {
                browserProps.MaxReconnectTries = m_browserProps.FlowReconnectAttempts;
            }
            if (m_browserProps.FlowReconnectIntervalInMsecs != -1)
            {
                browserProps.ReconnectRetryIntervalMs = m_browserProps.FlowReconnectIntervalInMsecs;
            }
            if (!String.Equals(m_browserProps.Selector, ""))
            {
                browserProps.Selector = m_browserProps.Selector;
            }

            try
            {
                foreach (string queue in queue_array)
                {
                    browsers.Add(m_client.CreateBrowser(queue, browserProps));
                }

                // Each pass asks every browser once for a message without blocking, so the queues
                // are served in turn; the loop ends only through the stop flag or an exception.
                while (!m_shutdownFlag)
                {
                    bool noMessages = true;
                    foreach (IBrowser browser in browsers)
                    {
                        if (m_shutdownFlag) { break; }

                        IMessage message = browser.GetNextNoWait();
                        if (message != null)
                        {
                            // deleteCount numbers browsed messages across all queues, so inline
                            // removal picks every deleteFrequency-th message overall; e.g. a
                            // frequency of 5 removes the 5th, 10th, 15th and so on, and 0 or less
                            // removes none.
                            ++deleteCount;
                            noMessages = false;

                            m_client.HandleBrowsedMessage(message);

                            // Buffered messages are kept undisposed until their batch is
                            // processed; unbuffered ones are disposed right after handling and any
                            // removal.
                            if (isBufferingMsgs)
                            {
                                deleteBuffer.Add(message);
                            }
                            else
                            {
                                if ((deleteFrequency > 0) && (deleteCount % deleteFrequency == 0))
                                {
                                    browser.Remove(message);
                                }
                                message.Dispose();
                            }

                        }
                    }
                    // Sleeps only when a whole pass found nothing in any queue, so a busy queue is
                    // read back to back.
                    if (noMessages)
                    {
                        // No messages in for any queue, sleep to avoid cpu strain at 100%
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    }

                    // In a batch, indexes 0, deleteFrequency, 2×deleteFrequency... are removed.
                    // Example: frequency 3 on a 7-message batch removes indexes 0, 3 and 6.
                    // Messages still in the buffer when the loop ends are disposed after it, not
                    // removed.
                    if (isBufferingMsgs && (deleteBuffer.Count >= deleteBufSize))
                    {
                        // With a single queue, each pass adds at most one message, so a batch is
                        // processed when it reaches exactly deleteBufSize; removal here goes by
                        // buffer index, not by deleteCount.
                        for (int i = 0; i < deleteBuffer.Count; ++i)
                        {
                            if ((deleteFrequency > 0) && (i % deleteFrequency == 0))
                            {
                                // Ack first browser, we only allow single queue
                                browsers[0].Remove(deleteBuffer[i]);
                            }
                            deleteBuffer[i].Dispose();
                        }
                        deleteBuffer.Clear();
                    }
                }
            }
            catch (OperationErrorException oe)
            {
                StringBuilder errorInfo = new StringBuilder();
                errorInfo.AppendFormat("CLIENT {0}: OperationErrorException during browsing: {1}, SubCode: {2}, Response Code: {3} Text: {4}",
                    m_client.IdStr, oe.Message, oe.ErrorInfo.SubCode.ToString(), oe.ErrorInfo.ResponseCode, oe.ErrorInfo.ErrorStr);
                logger.Error(errorInfo.ToString());
                // Besides being logged, the error details are kept on the client as its last error
                // response.
                m_client.LastErrorResponse = oe.ErrorInfo;
            }
            catch (Exception e)
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat("CLIENT {0}: Error received while queue browsing. Cause: {1}\n", m_client.IdStr, e);

                logger.Error(info.ToString());
            }

            // Cleanup runs whether the loop ended through the stop flag or an exception; the
            // browsers are disposed after the buffered messages.
            foreach (IMessage message in deleteBuffer)
            {
                message.Dispose();
            }

            // Assumes client does not release message
            foreach (IBrowser browser in browsers)
            {
                browser.Dispose();
            }
            browsers.Clear();

            // EndTime is set and IsPublishing is cleared before IsDone turns true.
            m_endTime = DateTime.UtcNow;
            m_isPublishing = false;
            m_donePublishing = true;

            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: queue browsing thread stopped", m_client.IdStr);
            }
        }
    }
}
