/*
 * Holds the state shared by the client-driven worker threads: the client, a volatile stop flag,
 * the publishing and done flags, and the start, end and last-publish times. StopPublish sets the
 * stop flag from another thread and the subclass Run loops poll it. Start and end times hold
 * DateTime.MaxValue and DateTime.MinValue until a run sets them. _WaitUntil gives subclasses a
 * sleep to an absolute deadline for pacing.
 */
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    using System;
    using System.Threading;

    /// <summary>
    /// Base class for threads that publish or consume through a client.
    /// </summary>
    class BasicThread
    {
        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

        protected CscsmpClient m_client;
        /// <summary>
        /// Volatile so that a stop requested on another thread is seen by the running loop without
        /// locking.
        /// </summary>
        protected volatile bool m_shutdownFlag;
        protected DateTime m_startTime;
        protected DateTime m_endTime;
        protected DateTime m_lastPubTime;
        protected volatile bool m_isPublishing;
        protected volatile bool m_donePublishing;
        protected long m_xaSize;
        protected long m_xaRollbackInterval;
        protected bool m_skipFinalCommit;

        public BasicThread(CscsmpClient client)
        {
            m_client = client;
            // A MaxValue start and a MinValue end mark a run that has neither begun nor finished.
            m_startTime = DateTime.MaxValue;
            m_endTime = DateTime.MinValue;
            m_lastPubTime = DateTime.MinValue;
        }

        public bool IsPublishing
        {
            get { return m_isPublishing; }
        }

        public bool IsDone
        {
            get { return m_donePublishing; }
        }

        public DateTime StartTime
        {
            get { return m_startTime; }
        }

        public DateTime EndTime
        {
            get { return m_endTime; }
        }

        public DateTime LastPubTime
        {
            get { return m_lastPubTime; }
        }

        /// <summary>
        /// Ask the thread to stop.
        /// </summary>
        public void StopPublish()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CLIENT {0}: Stopping thread", m_client.IdStr);
            }
            m_shutdownFlag = true;
        }

        public virtual void Reset()
        {
            // While a run is active, only the start time moves to now and the end time is left
            // alone; otherwise both go back to the not-run sentinels.
            if (IsPublishing)
            {
                m_startTime = DateTime.UtcNow;
                return;
            }
            m_startTime = DateTime.MaxValue;
            m_endTime = DateTime.MinValue;
        }

        /// <summary>
        /// Sleep until the given time; returns the remaining time (negative if already passed).
        /// </summary>
        protected TimeSpan _WaitUntil(DateTime nextTime)
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan waitTime = nextTime - now;
            // A past deadline returns the negative gap at once without sleeping, so a caller that
            // has fallen behind sends straight away and catches up; e.g. being 5 ms late returns
            // -5 ms.
            if (waitTime < TimeSpan.Zero)
            {
                return waitTime;
            }
            Thread.Sleep(waitTime);
            return waitTime;
        }
    }
}
