/*
 * Holds the option objects that a messaging test tool builds from its settings. MsgProperties is a
 * per-message template for publishing threads; its Clone gives each copy its own attachment
 * buffer, rebuilt destinations and a fresh ToolData, and UpdateAttachmentForToolData writes the
 * encoded ToolData into the front of that attachment. CacheProperties and QueueBrowserProperties
 * keep their values in BaseProperties under string keys made from private enum member names.
 * PublishProperties and StatsProperties use plain fields whose defaults are set in their
 * constructors. Each class's ToString gives a labelled summary with one value per line, showing
 * lists as counts rather than contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes;
using BrarariaSystems.Solclient.Messaging.Cache;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config
{
    /// <summary>
    /// This holds the per-message properties that is used by threads that are publishing
    /// </summary>
    [Serializable]
    public class MsgProperties : ICloneable
    {
        /// <summary>
        /// Clone copies only this reference, so a source and its clones share one payload array,
        /// and an in-place edit to it is seen by all of them.
        /// </summary>
        private byte[] m_xmlPayload;
        /// <summary>
        /// Unlike the payload, each instance owns its own buffer because Clone copies it element by
        /// element. UpdateAttachmentForToolData can therefore overwrite the front of one
        /// publisher's attachment without touching the others.
        /// </summary>
        private byte[] m_attachment;
        private IDestination m_topic;
        private IDestination m_queue;
        private int m_sdmId;
        /// <summary>
        /// Created in the constructor and exposed only through a getter, so the reference cannot be
        /// replaced afterwards. Its contents reach m_attachment only when
        /// UpdateAttachmentForToolData is called.
        /// </summary>
        private ToolData m_toolData;
        private bool m_ackImmediately;
        private string m_partitionKey;
        private string m_httpContentEncoding;
        private string m_httpContentType;
        private MessageObjectType m_messageObjectType;
        private ISchemaHelper m_schemaHelper;

        /// <summary>
        /// Each instance, including every clone, starts with its own new ToolData. The other
        /// reference fields start null until they are assigned.
        /// </summary>
        public MsgProperties()
        {
            m_toolData = new ToolData();
            m_ackImmediately = false;
        }

        #region Properties
        public byte[] XmlPayload
        {
            get { return m_xmlPayload; }
            set { m_xmlPayload = value; }
        }

        public byte[] Attachment
        {
            get { return m_attachment; }
            set { m_attachment = value; }
        }

        public IDestination Topic
        {
            get { return m_topic; }
            set { m_topic = value; }
        }

        public IDestination Queue
        {
            get { return m_queue; }
            set { m_queue = value; }
        }

        public int SdmId
        {
            get { return m_sdmId; }
            set { m_sdmId = value; }
        }

        /// <summary>
        /// There is no setter, which is what keeps a ToolData instance tied to a single
        /// MsgProperties.
        /// </summary>
        public ToolData ToolData
        {
            get { return m_toolData; }
        }

        public bool ADAckImmediately
        {
            get { return m_ackImmediately; }
            set { m_ackImmediately = value; }
        }
        public string PartitionKey
        {
            get { return m_partitionKey; }
            set { m_partitionKey = value; }
        }

        public string HttpContentEncoding
        {
            get { return m_httpContentEncoding; }
            set { m_httpContentEncoding = value; }
        }
        public string HttpContentType
        {
            get { return m_httpContentType; }
            set { m_httpContentType = value; }
        }
        public MessageObjectType MessageObjectType
        {
            get { return m_messageObjectType; }
            set { m_messageObjectType = value; }
        }

        public ISchemaHelper SchemaHelper
        {
            get { return m_schemaHelper; }
            set { m_schemaHelper = value; }
        }

        #endregion

        // the cloned message properties should NOT clone m_toolData, because it is unique per publisher
        public object Clone()
        {
            // The new instance gets its own ToolData from the constructor, and ToolData has no
            // setter, so it is never shared between publishers. HttpContentEncoding,
            // HttpContentType, PartitionKey, ADAckImmediately and MessageObjectType are not
            // copied, so the clone starts with their defaults.
            MsgProperties newInstance = new MsgProperties();
            // The payload is assigned by reference, while the attachment below is copied element
            // by element.
            newInstance.XmlPayload = m_xmlPayload;

            // A null attachment stays null in the clone. Otherwise the clone gets a new array of
            // the same length holding the same bytes.
            if (m_attachment != null)
            {
                newInstance.Attachment = new byte[m_attachment.Length];
                Array.Copy(m_attachment, newInstance.Attachment, m_attachment.Length);
            }

            // A null topic stays null. Otherwise the clone gets a new destination built from the
            // original's encoded name rather than a shared reference.
            if (m_topic != null)
            {
                try
                {
                    // For clone, use original also for defining a QueuePrefix queue or
                    // topic (if the encoded name does not form a queue).
                    newInstance.Topic = Helper.Destination.TopicFromEncodedName(
                                            Helper.Destination.GetEncodedName(m_topic));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // The encoded name is QueuePrefix with no queue name
                    newInstance.Topic = ContextFactory.Instance.CreateTopic(
                                            Helper.Destination.GetEncodedName(m_topic));
                }
            }

            // A null queue stays null. There is no catch here, unlike the topic case above, so any
            // exception from QueueFromEncodedName propagates out of Clone.
            if (m_queue != null)
            {
                // For clone, use original also for defining queue or
                // temporary queue (if the name indicates a temporary name).
                newInstance.Queue = Helper.Destination.QueueFromEncodedName(
                                        Helper.Destination.GetEncodedName(m_queue));
            }

            // SdmId is a value copy. The schema helper on the next line is a reference copy, so a
            // source and its clones share one helper instance.
            newInstance.SdmId = m_sdmId;

            newInstance.SchemaHelper = m_schemaHelper;

            return newInstance;
        }

        /// <summary>
        /// Encodes the current ToolData into the first EncodedSize bytes of the attachment. Call it
        /// after changing ToolData, or the attachment keeps the old bytes. Example with EncodedSize
        /// 40: a 100-byte attachment has bytes 0..39 overwritten and keeps bytes 40..99; a null or
        /// 20-byte attachment is replaced by a new 40-byte array that holds only the tool data.
        /// </summary>
        public void UpdateAttachmentForToolData()
        {
            // build the tool data into the byte array first
            byte[] attTmp = new byte[m_toolData.EncodedSize];
            // The temporary buffer is sized from EncodedSize, and that same count later decides
            // whether the attachment must grow, so the two must agree.
            m_toolData.Encode(attTmp);

            // if the Attachment size (from -msa) is less than what we need, do something about it
            if (m_attachment == null || (m_attachment.Length < m_toolData.EncodedSize))
            {
                // The new array starts zero-filled and the old contents are dropped rather than
                // carried over. After growing, the attachment is exactly EncodedSize bytes long.
                m_attachment = new byte[m_toolData.EncodedSize];
            }

            // copy the tool data bytes into the beginning of the attachment buffer
            Buffer.BlockCopy(attTmp, 0, m_attachment, 0, attTmp.Length);
        }
    }

    /// <summary>
    /// This holds the cache requests properties
    /// </summary>
    [Serializable]
    public class CacheProperties : BaseProperties
    {
        #region enum
        /// <summary>
        /// Each member's ToString() name, for example "CACHE_MSG_RATE", is the key used with
        /// BaseProperties. Renaming a member changes the stored key, but each property's getter and
        /// setter use the same member, so they stay matched.
        /// </summary>
        private enum PROPERTY
        {
            CACHE_TOPICS_LIST,
            CACHE_MSG_RATE,
            CACHE_NUM_MSGS,
            CACHE_REQ_MIN_SEQ,
            CACHE_REQ_MAX_SEQ,
            CACHE_REQ_WAIT_FOR_CONFIRM,
            CACHE_LIVE_DATA_ACTION
        };
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public CacheProperties()
        {
            // Seeds five of the seven values. WaitForConfirm and LiveDataAction are not set here,
            // so their getters rely on a value having been stored through their setters first.
            TopicsList = new string[0];
            // The literal 0 passes through the double-typed setter, so it is boxed as a double.
            // The getter's (double) unbox then succeeds; a value boxed as an int would make it
            // throw InvalidCastException.
            MsgRate = 0;
            NumMsgs = 0;
            // Both sequence bounds start at -1 instead of 0.
            CacheReqMinSeq = -1;
            CacheReqMaxSeq = -1;
        }
        #endregion

        #region Properties
        public string[] TopicsList
        {
            // Every getter unboxes or casts to the exact declared type. A value stored under one
            // of these keys by any path other than the matching setter must already have that
            // type.
            get { return (string[])GetPropertyValue(PROPERTY.CACHE_TOPICS_LIST.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_TOPICS_LIST.ToString(), value); }
        }

        public double MsgRate
        {
            get { return (double)GetPropertyValue(PROPERTY.CACHE_MSG_RATE.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_MSG_RATE.ToString(), value); }
        }

        public long NumMsgs
        {
            get { return (long)GetPropertyValue(PROPERTY.CACHE_NUM_MSGS.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_NUM_MSGS.ToString(), value); }
        }

        public long CacheReqMinSeq
        {
            get { return (long)GetPropertyValue(PROPERTY.CACHE_REQ_MIN_SEQ.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_REQ_MIN_SEQ.ToString(), value); }
        }

        public long CacheReqMaxSeq
        {
            get { return (long)GetPropertyValue(PROPERTY.CACHE_REQ_MAX_SEQ.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_REQ_MAX_SEQ.ToString(), value); }
        }

        public bool WaitForConfirm
        {
            get { return (bool)GetPropertyValue(PROPERTY.CACHE_REQ_WAIT_FOR_CONFIRM.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_REQ_WAIT_FOR_CONFIRM.ToString(), value); }
        }

        public CacheLiveDataAction LiveDataAction
        {
            // The cast to the enum type needs a boxed CacheLiveDataAction (or an enum-compatible
            // boxed value) to be stored under this key.
            get { return (CacheLiveDataAction)GetPropertyValue(PROPERTY.CACHE_LIVE_DATA_ACTION.ToString()); }
            set { SetPropertyValue(PROPERTY.CACHE_LIVE_DATA_ACTION.ToString(), value); }
        }
        #endregion

        /// <summary>
        /// Prints the number of topics, not their names. It reads all seven properties, including
        /// the two the constructor leaves unset.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
 
            sb.AppendFormat("Topics List Size      : {0}\n", TopicsList.Length);
            sb.AppendFormat("Msg Rate              : {0}\n", MsgRate);
            sb.AppendFormat("Num Msg               : {0}\n", NumMsgs);
            sb.AppendFormat("Min Sequence Number   : {0}\n", CacheReqMinSeq);
            sb.AppendFormat("Max Sequence Number   : {0}\n", CacheReqMaxSeq);
            sb.AppendFormat("Wait For Confirm      : {0}\n", WaitForConfirm);
            sb.AppendFormat("Live Data Action      : {0}\n", LiveDataAction);

            return sb.ToString();
        }
     }

    /// <summary>
    /// This holds the queue browser properties
    /// </summary>
    [Serializable]
    public class QueueBrowserProperties : BaseProperties
    {
        #region enum
        /// <summary>
        /// Same key scheme as CacheProperties, using this class's own member names.
        /// BROWSE_FLOW_RETRY_INTERVAL_IN_MSECS backs the property named
        /// FlowReconnectIntervalInMsecs.
        /// </summary>
        private enum PROPERTY
        {
            BROWSE_QUEUES_LIST,
            BROWSE_SELECTOR,
            BROWSE_DELETE_FREQ,
            BROWSE_DELETE_BUF_SIZE,
            BROWSE_FLOW_RECONNECT_ATTEMPTS,
            BROWSE_FLOW_RETRY_INTERVAL_IN_MSECS
        };
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public QueueBrowserProperties()
        {
            // Only the list and the selector are seeded. DeleteFrequency, DeleteBufSize and both
            // flow-reconnect values must be set before their getters or ToString run, because
            // their int casts need a stored value.
            QueuesList = new string[0];
            // The selector starts as an empty string rather than null.
            Selector = "";
        }
        #endregion

        #region Properties
        public string[] QueuesList
        {
            get { return (string[])GetPropertyValue(PROPERTY.BROWSE_QUEUES_LIST.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_QUEUES_LIST.ToString(), value); }
        }

        public string Selector
        {
            get { return (string)GetPropertyValue(PROPERTY.BROWSE_SELECTOR.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_SELECTOR.ToString(), value); }
        }
        
        public int DeleteFrequency
        {
            get { return (int)GetPropertyValue(PROPERTY.BROWSE_DELETE_FREQ.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_DELETE_FREQ.ToString(), value); }
        }

        public int DeleteBufSize
        {
            get { return (int)GetPropertyValue(PROPERTY.BROWSE_DELETE_BUF_SIZE.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_DELETE_BUF_SIZE.ToString(), value); }
        }

        public int FlowReconnectAttempts
        {
            get { return (int)GetPropertyValue(PROPERTY.BROWSE_FLOW_RECONNECT_ATTEMPTS.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_FLOW_RECONNECT_ATTEMPTS.ToString(), value); }
        }
        public int FlowReconnectIntervalInMsecs
        {
            get { return (int)GetPropertyValue(PROPERTY.BROWSE_FLOW_RETRY_INTERVAL_IN_MSECS.ToString()); }
            set { SetPropertyValue(PROPERTY.BROWSE_FLOW_RETRY_INTERVAL_IN_MSECS.ToString(), value); }
        }


        #endregion

        /// <summary>
        /// Queues are shown as a count only, and the selector is printed as stored.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Queues List Size      : {0}\n", QueuesList.Length);                        
            sb.AppendFormat("Selector              : {0}\n", Selector);
            sb.AppendFormat("DeleteFrequency       : {0}\n", DeleteFrequency);    
            sb.AppendFormat("DeleteBufSize         : {0}\n", DeleteBufSize); 
            sb.AppendFormat("Flow reconnect Attempts: {0}\n", FlowReconnectAttempts);
            sb.AppendFormat("flow retry interval in MSecs: {0}\n", FlowReconnectIntervalInMsecs);
            return sb.ToString();
        }
     }

    /// <summary>
    /// This holds the publish properties
    /// </summary>
    [Serializable]
    public class PublishProperties : BaseProperties
    {
        /// <summary>
        /// Unlike CacheProperties and QueueBrowserProperties, this class keeps its values in its
        /// own fields rather than in BaseProperties. ToString reads Length on several of these
        /// arrays, so they must stay non-null.
        /// </summary>
        private string[] m_xmlPayloadList;
        private string[] m_attachmentList;
        private string[] m_topicsList;
        private string[] m_queuesList;
        private MessageDeliveryMode m_msgType;
        private double m_msgRate;
        private long m_numMsgsAcrossAllClients;
        private int[] m_xmlSizeList;
        private int[] m_attachmentSizeList;
        private UserCos m_userCos;
        private int m_rateCheckInterval;
        private bool m_pubToOne;
        private double m_burstDuration;
        private double m_interBurstDuration;

        private string m_httpContentEncoding;
        private string m_httpContentType;

        private bool m_DMQEligible;
        private long m_TTL;
        private bool m_eliding;
        private int m_sendMultiple;
        private int m_streamIdOffset;
        private int m_orderOffset;
        private bool m_msgRateIsMax;
        private int m_ackImmediatelyInterval;
        private string[] m_transactedSessionNameList;
        private int m_transactionSize;
        private int m_transactionRollbackInterval;
        private bool m_skipFinalCommit;
        private string[] m_partitionKeyList;
        private MessageObjectType[] m_messageObjectTypeList;


        private bool m_wantTraceCreationContext;
        private bool m_wantTraceTransportContext;
        private string m_baggage;

        private ISchemaHelper[] m_schemaList;


        /// <summary>
        /// constructor
        /// </summary>
        public PublishProperties()
        {
            // Every array property starts empty rather than null, which keeps the Length reads in
            // ToString working. HttpContentEncoding, HttpContentType, TraceBaggage and the two
            // trace flags are not set here, so they keep the field defaults of null and false.
            XmlPayloadList = new string[0];
            AttachmentList = new string[0];
            TopicsList = new string[0];
            QueuesList = new string[0];
            MsgType = MessageDeliveryMode.Direct;
            // The default rate is 1, not 0, while the message count starts at 0.
            MsgRate = 1;
            NumMsgsAcrossAllClients = 0;
            XmlSizeList = new int[0];
            AttachmentSizeList = new int[0];
            UserCos = UserCos.Cos1;
            RateCheckInterval = 10;
            PubToOne = false;
            BurstDuration = 0;
            InterBurstDuration = 0;
            DMQEligible = false;
            // TTL, SendMultiple and StreamIdOffset start at -1, while OrderOffset starts at 0.
            TTL = -1;
            Eliding = false;
            SendMultiple = -1;
            StreamIdOffset = -1;
            OrderOffset = 0;
            MsgRateIsMax = false;

             //Guaranteed
            ADAckImmediatelyInterval = 0;
            // These guaranteed-delivery defaults all start at zero or empty. SkipFinalCommit
            // starts false.
            ADTransactedSessionNameList  = new string[0];
            ADTransactionSize = 0;
            ADTransactionRollbackInterval = 0;
            SkipFinalCommit = false;
            PartitionKeyList = new string[0];
            MessageObjectTypeList = new MessageObjectType[0];
            SchemaList = new ISchemaHelper[0];
        }

        #region Properties
        public string[] XmlPayloadList
        {
            get { return m_xmlPayloadList; }
            set { m_xmlPayloadList = value; }
        }

        public string[] AttachmentList
        {
            get { return m_attachmentList; }
            set { m_attachmentList = value; }
        }

        public string[] TopicsList
        {
            get { return m_topicsList; }
            set { m_topicsList = value; }
        }

        public string[] QueuesList
        {
            get { return m_queuesList; }
            set { m_queuesList = value; }
        }

        public MessageDeliveryMode MsgType
        {
            get { return m_msgType; }
            set { m_msgType = value; }
        }

        public double MsgRate
        {
            get { return m_msgRate; }
            set { m_msgRate = value; }
        }

        public bool MsgRateIsMax
        {
            get { return m_msgRateIsMax; }
            set { m_msgRateIsMax = value; }
        }

        public long NumMsgsAcrossAllClients
        {
            get { return m_numMsgsAcrossAllClients; }
            set { m_numMsgsAcrossAllClients = value; }
        }

        public int[] XmlSizeList
        {
            get { return m_xmlSizeList; }
            set { m_xmlSizeList = value; }
        }

        public int[] AttachmentSizeList
        {
            get { return m_attachmentSizeList; }
            set { m_attachmentSizeList = value; }
        }

        public UserCos UserCos
        {
            get { return m_userCos; }
            set { m_userCos = value; }
        }

        public int RateCheckInterval
        {
            get { return m_rateCheckInterval; }
            set { m_rateCheckInterval = value; }
        }

        public bool PubToOne
        {
            get { return m_pubToOne; }
            set { m_pubToOne = value; }
        }

        public double BurstDuration
        {
            get { return m_burstDuration; }
            set { m_burstDuration = value; }
        }

        public double InterBurstDuration
        {
            get { return m_interBurstDuration; }
            set { m_interBurstDuration = value; }
        }

        public string HttpContentEncoding
        {
            get { return m_httpContentEncoding; }
            set { m_httpContentEncoding = value; }
        }
        public string HttpContentType
        {
            get { return m_httpContentType; }
            set { m_httpContentType = value; }
        }


        public bool DMQEligible
        {
            get { return m_DMQEligible; }
            set { m_DMQEligible = value; }
        }

        public long TTL
        {
            get { return m_TTL; }
            set { m_TTL = value; }
        }

        public bool Eliding
        {
            get { return m_eliding; }
            set { m_eliding = value; }
        }

        public int SendMultiple
        {
            get { return m_sendMultiple; }
            set { m_sendMultiple = value; }
        }

        public int StreamIdOffset
        {
            get { return m_streamIdOffset; }
            set { m_streamIdOffset = value; }
        }

        public int OrderOffset
        {
            get { return m_orderOffset; }
            set { m_orderOffset = value; }
        }

        public int ADAckImmediatelyInterval
        {
            get { return m_ackImmediatelyInterval; }
            set { m_ackImmediatelyInterval = value; }
        }

        public string[] ADTransactedSessionNameList
        {
            get { return m_transactedSessionNameList; }
            set { m_transactedSessionNameList = value; }
        }

        public int ADTransactionSize
        {
            get { return m_transactionSize; }
            set { m_transactionSize = value; }
        }

        public int ADTransactionRollbackInterval
        {
            get { return m_transactionRollbackInterval; }
            set { m_transactionRollbackInterval = value; }
        }
        public bool SkipFinalCommit
        {
            get { return m_skipFinalCommit; }
            set { m_skipFinalCommit = value; }
        }

        public string[] PartitionKeyList
        {
            get { return m_partitionKeyList; }
            set { m_partitionKeyList = value; }
        }

        public MessageObjectType[] MessageObjectTypeList
        {
            get { return m_messageObjectTypeList; }
            set { m_messageObjectTypeList = value; }
        }


        public bool WantTraceCreationContext
        {
            get { return m_wantTraceCreationContext; }
            set { m_wantTraceCreationContext = value; }
        }
        public bool WantTraceTransportContext
        {
            get { return m_wantTraceTransportContext; }
            set { m_wantTraceTransportContext = value; }
        }
        public string TraceBaggage
        {
            get { return m_baggage; }
            set { m_baggage = value; }
        }

        public ISchemaHelper[] SchemaList
        {
            get { return m_schemaList; }
            set { m_schemaList = value; }
        }
        
        #endregion

        /// <summary>
        /// Expands an "-msas" sweep of the form "start,step,end" into every size from start up to
        /// end, inclusive. For example, "100,50,250" gives 100,150,200,250, and "100,50,220" gives
        /// 100,150,200 because the end is not reached exactly. A start greater than end gives an
        /// empty array. Any count other than three fields or a step below one throws, and
        /// int.Parse throws FormatException or OverflowException on fields that are not numbers or
        /// do not fit in an int.
        /// </summary>
        internal int[] getAttachmentSizeListFromAttachmentSizeSweep(string attachmentSizeSweep)
        {
            // Split does no trimming and keeps empty fields. For example, "100,50," yields three
            // fields, and the empty last one then fails in int.Parse with FormatException, while
            // "100,50" fails the count check.
            string[] fields = attachmentSizeSweep.Split(',');
            if (fields.Length != 3)
            {
                throw new Exception("ERROR: Must specify start,step,end in bytes for msas");
            }

            // int.Parse with its default style accepts leading and trailing whitespace and a
            // leading sign, so "100, 50, 250" parses and a negative start is allowed.
            int start = int.Parse(fields[0]);
            int step = int.Parse(fields[1]);
            int end = int.Parse(fields[2]);
            // This check runs after parsing. A field that is not a number therefore throws
            // FormatException before the step is looked at, and a step of 0 or less is rejected
            // here before it could stop the loop from advancing.
            if (step <= 0)
            {
                throw new Exception("ERROR: Must specify a step above zero for msas");
            }

            List<int> messageSizes = new List<int>();
            int iter = 0;
            // iter is the offset from start and grows by step each pass. For "100,50,220" the sums
            // are 100, 150 and 200; the next sum, 250, exceeds 220 and ends the loop.
            while (start+iter <= end)
            {
                messageSizes.Add(start + iter);
                iter += step;
            }

            // The list is returned as an int[], the same type as AttachmentSizeList.
            return messageSizes.ToArray();
        }

        /// <summary>
        /// The summary leaves out the HTTP content settings, partition keys, message object types,
        /// trace settings and schemas.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Xml Payload List Size : {0}\n", XmlPayloadList.Length);
            sb.AppendFormat("Att List Size         : {0}\n", AttachmentList.Length);
            sb.AppendFormat("Topics List Size      : {0}\n", TopicsList.Length);
            sb.AppendFormat("Queues List Size      : {0}\n", QueuesList.Length);
            sb.AppendFormat("Msg Type              : {0}\n", MsgType);
            sb.AppendFormat("Msg Rate              : {0}\n", MsgRate);
            sb.AppendFormat("Num Msg               : {0}\n", NumMsgsAcrossAllClients);
            sb.AppendFormat("Xml Size List Size    : {0}\n", XmlSizeList.Length);
            sb.AppendFormat("Att Size List Size    : {0}\n", AttachmentSizeList.Length);         
            // The SendMultiple value is printed under the label "Send Vector Size".
            sb.AppendFormat("Send Vector Size      : {0}\n", SendMultiple);
            sb.AppendFormat("User Cos              : {0}\n", UserCos);
            sb.AppendFormat("Rate Check Interval   : {0}\n", RateCheckInterval);
            sb.AppendFormat("Pub To One            : {0}\n", PubToOne);
            sb.AppendFormat("Burst Duration        : {0}\n", BurstDuration);
            sb.AppendFormat("Inter Burst Duration  : {0}\n", InterBurstDuration);

            sb.AppendFormat("DMQ Eligible          : {0}\n", DMQEligible);
            sb.AppendFormat("TTL                   : {0}\n", TTL);
            sb.AppendFormat("Eliding Eligible      : {0}\n", Eliding);
            sb.AppendFormat("Stream Id Offset      : {0}\n", StreamIdOffset);
            sb.AppendFormat("Order Offset          : {0}\n", OrderOffset);
            sb.AppendFormat("Msg Rate Is Max       : {0}\n", MsgRateIsMax);

            sb.AppendFormat("AckImmediateInterval  : {0}\n", ADAckImmediatelyInterval);
            sb.AppendFormat("XA Session List Size  : {0}\n", ADTransactedSessionNameList.Length);
            sb.AppendFormat("XA Size               : {0}\n", ADTransactionSize);
            sb.AppendFormat("XA Rollback Interval  : {0}\n", ADTransactionRollbackInterval);
            sb.AppendFormat("Skip Final Commit     : {0}\n", SkipFinalCommit);

            return sb.ToString();
        }
    }

    /// <summary>
    /// This holds the statistics properties
    /// </summary>
    [Serializable]
    public class StatsProperties : BaseProperties
    {

        #region private fields
        /// <summary>
        /// Plain fields with no key lookup, so every value has a well-defined default even before
        /// the constructor's assignments.
        /// </summary>
        private bool m_wantLatency;
        private bool m_wantPayloadCheck;
        private bool m_wantOrderCheck;
        private bool m_wantOrderMemory;
        private bool m_wantCIDStats;
        private bool m_wantFullMsgCheck;
        private int m_latencyNumBuckets;
        private int m_latencyGranularity;
        private double m_latencyWarmupInSec;
        private int m_rateStatsInterval;
        private bool m_wantUDCheck;
        private bool m_wantADResponseCheck;
        private bool m_wantSdmCheck;

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public StatsProperties()
        {
            // Every check flag starts off, so WantToolData is false for a freshly constructed
            // instance.
            WantLatency = false;
            WantPayloadCheck = false;
            WantOrderCheck = false;
            WantOrderMemory = false;
            WantCIDStats = false;
            WantFullMsgCheck = false;
            // Default latency settings: 1024 buckets, granularity 11, a 0.5-second warmup and a
            // rate-statistics interval of 1.
            LatencyNumBuckets = 1024;
            LatencyGranularity = 11;
            LatencyWarmupInSec = 0.5;
            RateStatsInterval = 1;
            WantUDCheck = false;
            WantADResponseCheck = false;
            WantSdmCheck = false;
        }

        #region Properties
        public bool WantLatency
        {
            get { return m_wantLatency; }
            set { m_wantLatency = value; }
        }

        public bool WantPayloadCheck
        {
            get { return m_wantPayloadCheck; }
            set { m_wantPayloadCheck = value; }
        }

        public bool WantOrderCheck
        {
            get { return m_wantOrderCheck; }
            set { m_wantOrderCheck = value; }
        }

        public bool WantOrderMemory
        {
            get { return m_wantOrderMemory; }
            set { m_wantOrderMemory = value; }
        }

        public bool WantCIDStats
        {
            get { return m_wantCIDStats; }
            set { m_wantCIDStats = value; }
        }
        public bool WantFullMsgCheck
        {
            get { return m_wantFullMsgCheck; }
            set { m_wantFullMsgCheck = value; }
        }

        public int LatencyNumBuckets
        {
            get { return m_latencyNumBuckets; }
            set { m_latencyNumBuckets = value; }
        }

        public int LatencyGranularity
        {
            get { return m_latencyGranularity; }
            set { m_latencyGranularity = value; }
        }

        public double LatencyWarmupInSec
        {
            get { return m_latencyWarmupInSec; }
            set { m_latencyWarmupInSec = value; }
        }

        public int RateStatsInterval
        {
            get { return m_rateStatsInterval; }
            set { m_rateStatsInterval = value; }
        }

        public bool WantUDCheck
        {
            get { return m_wantUDCheck; }
            set { m_wantUDCheck = value; }
        }

        public bool WantADResponseCheck
        {
            get { return m_wantADResponseCheck; }
            set { m_wantADResponseCheck = value; }
        }

        public bool WantSdmCheck
        {
            get { return m_wantSdmCheck;}
            set {m_wantSdmCheck = value;}
        }

        /// <summary>
        /// Derived on each read from four of the flags and never stored. For example, setting only
        /// WantOrderMemory makes it true, while setting only WantSdmCheck leaves it false.
        /// </summary>
        public bool WantToolData
        {
            get
            {
                // WantCIDStats, WantFullMsgCheck, WantUDCheck, WantADResponseCheck and
                // WantSdmCheck do not affect this result.
                if (WantLatency || WantPayloadCheck || WantOrderCheck || WantOrderMemory)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
 
        #endregion 
        /// <summary>
        /// Prints only the stored settings; the derived WantToolData is not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Latency               : {0}\n", WantLatency);
            sb.AppendFormat("Payload Check         : {0}\n", WantPayloadCheck);
            sb.AppendFormat("Order Check           : {0}\n", WantOrderCheck);
            sb.AppendFormat("Order Memory          : {0}\n", WantOrderMemory);
            sb.AppendFormat("CID Stats             : {0}\n", WantCIDStats);
            sb.AppendFormat("Full Msg Check        : {0}\n", WantFullMsgCheck);
            sb.AppendFormat("Latency Num Buckets   : {0}\n", LatencyNumBuckets);
            sb.AppendFormat("Latency Granularity   : {0}\n", LatencyGranularity);
            sb.AppendFormat("Latency Warmup        : {0}\n", LatencyWarmupInSec);
            sb.AppendFormat("Rate Stats Interval   : {0}\n", RateStatsInterval);
            sb.AppendFormat("UD Check              : {0}\n", WantUDCheck);
            sb.AppendFormat("AD Response Check     : {0}\n", WantADResponseCheck);
            sb.AppendFormat("Sdm Check             : {0}\n", WantSdmCheck);

            return sb.ToString();
        }
    }

}
