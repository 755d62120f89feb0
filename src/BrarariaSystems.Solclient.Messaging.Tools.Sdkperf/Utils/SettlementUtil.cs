using System;
using System.Collections.Generic;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Cycles through a fixed sequence of settlement outcomes, one per call.
    /// </summary>
    public class SettlementUtil
    {
        private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();
        private List<MessageOutcome> m_messageOutcomes;
        private int m_iOutcome;
        /// <summary>
        /// Create a SettlementUtil based on a given pattern. "A" represents Accepted, "F" Failed and "R" Rejected.
        /// Example: settlementPattern "ARF" will cause message to be accepted, rejected and failed in turn.
        /// </summary>
        /// <param name="settlementPattern">SettlementPattern containing A, F and R</param>
        public SettlementUtil(string settlementPattern)
        {
            // Makes the pattern case-insensitive, so "arf" works like "ARF".
            settlementPattern = settlementPattern.ToUpper();
            m_iOutcome = 0;
            m_messageOutcomes = new List<MessageOutcome>();
            for(int i = 0; i < settlementPattern.Length; i++)
            {
                if(settlementPattern[i].Equals('A'))
                {
                    m_messageOutcomes.Add(MessageOutcome.Accepted);
                }
                else if(settlementPattern[i].Equals('R'))
                {
                    m_messageOutcomes.Add(MessageOutcome.Rejected);
                }
                else if(settlementPattern[i].Equals('F'))
                {
                    m_messageOutcomes.Add(MessageOutcome.Failed);
                }
                else{
                    // Invalid characters are skipped rather than rejected; a pattern with no A, R
                    // or F leaves the list empty.
                    logger.Warn("Invalid character used in settlement pattern: " + settlementPattern[i]);
                }
            }
        }
        /// <summary>
        /// Return the next settlement that should be applied to the next message
        /// </summary>
        /// <returns>The next message outcome to use</returns>
        public MessageOutcome GenNextOutcome()
        {
            // A pattern without A, R or F accepts, as no pattern does; the class is not
            // thread-safe.
            if (m_messageOutcomes.Count == 0)
            {
                return MessageOutcome.Accepted;
            }
            MessageOutcome settlementIndicationToUse = m_messageOutcomes[m_iOutcome++];
            // Wraps the index, e.g. for "ARF" the calls return A, R, F, A, R, ...
            m_iOutcome = m_iOutcome % m_messageOutcomes.Count;
            return settlementIndicationToUse;
        }
    }
}
