/*
 * Holds whether a flow or queue browser is up, together with its active-flow indication state, and
 * turns that state into a display name.
 */
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    using System;

    using Utils.DataTypes;

    /// <summary>
    /// Class used to represent the state of flow/queue browser.
    /// </summary>
    public class FlowStatus
    {
        private bool m_isUp;
        private ActiveFlowIndicationType m_afiState;

        /// <summary>
        /// A new status starts down, with the state UNKNOWN.
        /// </summary>
        public FlowStatus()
        {
            m_isUp = false;
            m_afiState = ActiveFlowIndicationType.UNKNOWN;
        }

        public FlowStatus(bool isUp, ActiveFlowIndicationType afiState)
        {
            m_isUp = isUp;
            m_afiState = afiState;
        }

        public ActiveFlowIndicationType AfiState
        {
            get { return m_afiState; }
            set { m_afiState = value; }
        }

        public bool IsUp
        {
            get { return m_isUp; }
            set { m_isUp = value; }
        }

        /// <summary>
        /// Maps the three known states to their names; any other value keeps the text "Unsupported
        /// AFI state".
        /// </summary>
        public string getAfiStateString()
        {
            String afiStateString = "Unsupported AFI state";

            switch (m_afiState)
            {
                case ActiveFlowIndicationType.UNKNOWN:
                    afiStateString = "UNKNOWN";
                    break;
                case ActiveFlowIndicationType.ACTIVE:
                    afiStateString = "ACTIVE";
                    break;
                case ActiveFlowIndicationType.INACTIVE:
                    afiStateString = "INACTIVE";
                    break;
                default:
                    break;
            }
            return afiStateString;
        }
    }
}
