/*
 * Encodes and decodes a compact block of per-message tracking values carried in a message payload:
 * a latency timestamp, a message id, a stream id, two integrity values, a republished mark, and a
 * transaction identifier with its message index and size. The block is a fixed header, then a
 * 32-bit big-endian flag word, then only the present fields, each big-endian, in ascending
 * flag-bit order. A field counts as present by a sentinel rule, except latency, which has its own
 * flag set by its setter. EncodedSize sizes the buffer for Encode, Decode parses a received block
 * and records DecodedSize, and Clear resets every field to absent.
 */
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    using System;
    using System.Text;

    /// <summary>
    /// Class used to store data to be sent in the payload of messages.
    /// </summary>
    public class ToolData
    {
        /// <summary>
        /// Every encoded block starts with these four bytes; Decode treats input whose first four
        /// bytes differ as having no tool data.
        /// </summary>
        private static readonly byte[] TOOL_DATA_HEADER = { (byte)0x50, (byte)0x1A, (byte)0xCE, (byte)0x01 };

        // Tool Data and decode/encode helper variables
        public static readonly int TOOLDATA_BIT_CRC_XMLBODY = 0x00000001;     // Included in tool data encoding
        public static readonly int TOOLDATA_BIT_STREAM_ID = 0x00000002;     // Included in tool data encoding
        /// <summary>
        /// Neither Encode nor Decode uses this bit; Decode reads no bytes for it.
        /// </summary>
        public static readonly int TOOLDATA_BIT_RFFU2 = 0x00000004;             // Reserved Future Feature Use bit 2
        public static readonly int TOOLDATA_BIT_CRC_BINATTACH = 0x00000008;     // Included in tool data encoding
        public static readonly int TOOLDATA_BIT_MSG_ID = 0x00000010;     // Included in tool data encoding
        public static readonly int TOOLDATA_BIT_LATENCY = 0x00000020;     // Included in tool data encoding
        /// <summary>
        /// Republished is carried by this bit alone and adds no bytes.
        /// </summary>
        public static readonly int TOOLDATA_BIT_REPUBLISHED = 0x00000040;     // Included in tool data encoding
        public static readonly int TOOLDATA_BIT_TRANSACTION_ID = 0x00000080;  // Included in tool data encoding

        /// <summary>
        /// Single-character names; PROP_MAX_LENGTH matches their length.
        /// </summary>
        public const string PROP_CRC_XML_PAYLOAD = "x";
        public const string PROP_CRC_BIN_ATTACH = "b";
        public const string PROP_STREAM_ID = "s";
        public const string PROP_MESSAGE_ID = "m";
        public const string PROP_LATENCY = "l";
        public const string PROP_REPUBLISHED = "r";

        public const int PROP_MAX_LENGTH = 1;

        // TD specific values
        private long m_latency;                         // present if bit in latency bit is set
        private long m_msgId;                           // present if bit in msgId bit is set
        private int m_streamId;                         // present if bit in streamId bit is set
        private int m_crcBinAttach;                     // present if bit in crc_binAttach bit is set
        private int m_crcXmlPayload;                    // present if bit in crc_xmlBody bit is set
        private bool m_republished;                     // present if bit in republished bit is set
        private long m_transactionId;                   // present if bit in transaction ID is set
        private int m_transactionMsgId;                 // present if bit in transaction ID is set
        private int m_transactionSize;                  // present if bit in transaction ID is set

        // Decoding flags        
        private bool m_hasLatency;                      // True if we are tracking a latency in this message
        private int m_decodedSize;                      // Size of tooldata entry read, header included

        /// <summary>
        /// Starts with every field absent under the sentinel rules: stream id and transaction
        /// values at -1, ids and integrity values at their default of 0, and no latency.
        /// </summary>
        public ToolData()
        {
            m_streamId = -1;
            m_hasLatency = false;
            m_transactionId = -1;
            m_transactionMsgId = -1;
            m_transactionSize = -1;
        }

        public long Latency
        {
            get { return m_latency; }
            // Setting latency always marks it present, even when the value is 0; only Clear
            // removes it.
            set
            {
                m_latency = value;
                m_hasLatency = true;
            }
        }

        public long MsgId
        {
            get { return m_msgId; }
            set { m_msgId = value; }
        }

        public int StreamId
        {
            get { return m_streamId; }
            set { m_streamId = value; }
        }

        public int CrcBinAttach
        {
            get { return m_crcBinAttach; }
            set { m_crcBinAttach = value; }
        }

        public int CrcXmlPayload
        {
            get { return m_crcXmlPayload; }
            set { m_crcXmlPayload = value; }
        }

        public bool Republished
        {
            get { return m_republished; }
            set { m_republished = value; }
        }

        /// <summary>
        /// The transaction values have no setters; they change only through SetTransactionInfo,
        /// Decode and Clear.
        /// </summary>
        public long TransactionId
        {
            get { return m_transactionId; }
        }

        public int TransactionMsgId
        {
            get { return m_transactionMsgId; }
        }

        public int TransactionSize
        {
            get { return m_transactionSize; }
        }

        public int EncodedSize
        {
            get
            {
                // Header plus the 4-byte flag word, then 8 bytes per long field, 4 per int field
                // and 16 for the transaction triple; republished adds nothing. E.g. with a stream
                // id and a message id present: 4 + 4 + 4 + 8 = 20 bytes.
                int encodedSize = TOOL_DATA_HEADER.Length + 4 /* 0x??????? */;
                if (HasLatency())
                {
                    encodedSize += 8;
                }
                if (HasMsgId())
                {
                    encodedSize += 8;
                }
                if (HasStreamId())
                {
                    encodedSize += 4;
                }
                if (HasCrcBinAttach())
                {
                    encodedSize += 4;
                }
                if (HasCrcXmlPayload())
                {
                    encodedSize += 4;
                }
                if (HasTransactionIdentifier())
                {
                    encodedSize += 8 + 4 + 4;
                }
                return encodedSize;
            }
        }

        public int DecodedSize
        {
            get { return m_decodedSize; }
        }

        public bool HasLatency()
        {
            return m_hasLatency;
        }

        /// <summary>
        /// A message id of 0 counts as absent, so it is neither encoded nor printed.
        /// </summary>
        public bool HasMsgId()
        {
            return m_msgId != 0;
        }

        /// <summary>
        /// Any negative stream id counts as absent; 0 is a valid id.
        /// </summary>
        public bool HasStreamId()
        {
            return m_streamId >= 0;
        }

        /// <summary>
        /// An integrity value of 0 counts as absent, so a real value of 0 is dropped on encode and
        /// reads as absent after decode.
        /// </summary>
        public bool HasCrcBinAttach()
        {
            return m_crcBinAttach != 0;
        }

        public bool HasCrcXmlPayload()
        {
            return m_crcXmlPayload != 0;
        }

        /// <summary>
        /// Only the transaction id decides presence; the message index and size are encoded with it
        /// whatever their values.
        /// </summary>
        public bool HasTransactionIdentifier()
        {
            return m_transactionId != -1;
        }

        /// <summary>
        /// Passing -1 as the transaction id makes the identifier absent again.
        /// </summary>
        public void SetTransactionInfo(long transactionId,
                                       int transactionMsgId,
                                       int transactionSize)
        {
            m_transactionId = transactionId;
            m_transactionMsgId = transactionMsgId;
            m_transactionSize = transactionSize;
        }

        /// <summary>
        /// True when Encode would set any flag bit, including republished, which adds no bytes.
        /// </summary>
        public bool HasData()
        {
            if (HasLatency()
                || HasMsgId()
                || HasStreamId()
                || HasCrcBinAttach()
                || HasCrcXmlPayload()
                || Republished
                || HasTransactionIdentifier())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decode calls this before parsing and after a bounds failure, so a rejected or failed
        /// decode leaves every field absent and DecodedSize at 0.
        /// </summary>
        public void Clear()
        {
            m_latency = 0;
            m_msgId = 0;
            m_streamId = -1;
            m_crcBinAttach = 0;
            m_crcXmlPayload = 0;
            m_decodedSize = 0;
            m_hasLatency = false;
            m_republished = false;
            m_transactionId = -1;
            m_transactionMsgId = -1;
            m_transactionSize = -1;
        }

        /// <summary>
        /// Throws OverflowException when dest is shorter than EncodedSize; bytes of dest beyond
        /// EncodedSize are left untouched.
        /// </summary>
        public void Encode(byte[] dest /* fixed size must be EncodedSize */)
        {
            if (EncodedSize > dest.Length)
            {
                throw new OverflowException("Encode destination too small");
            }

            // Load header

            Array.Copy(TOOL_DATA_HEADER, dest, TOOL_DATA_HEADER.Length);

            int encodedSize = TOOL_DATA_HEADER.Length;
            int bitFlags = 0;               // Attribute bits (32 bit Big Endian)

            // Field writes start after the flag word, whose bytes are filled in only at the end,
            // once every present field has set its bit.
            encodedSize += 4; // "0x???????"

            // Encode the Ids, then update the bit flags second

            if (HasCrcXmlPayload())
            {
                //Value Term
                byte[] crcXmlPayloadArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_crcXmlPayload));
                // HostToNetworkOrder followed by BitConverter.GetBytes produces big-endian bytes
                // on any host; each copy moves encodedSize on by 4 or 8.
                Buffer.BlockCopy(crcXmlPayloadArr, 0, dest, encodedSize, crcXmlPayloadArr.Length);
                encodedSize += crcXmlPayloadArr.Length;   // "0x???????"
                bitFlags |= ToolData.TOOLDATA_BIT_CRC_XMLBODY;
            }
            if (HasStreamId())
            {
                //Value Term
                byte[] streamIdArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_streamId));
                Buffer.BlockCopy(streamIdArr, 0, dest, encodedSize, streamIdArr.Length);
                encodedSize += streamIdArr.Length;   // "0x???????"
                bitFlags |= ToolData.TOOLDATA_BIT_STREAM_ID;
            }
            if (HasCrcBinAttach())
            {
                //Value Term
                byte[] crcBinAttachArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_crcBinAttach));
                Buffer.BlockCopy(crcBinAttachArr, 0, dest, encodedSize, crcBinAttachArr.Length);
                encodedSize += crcBinAttachArr.Length;   // "0x???????"
                bitFlags |= ToolData.TOOLDATA_BIT_CRC_BINATTACH;
            }
            if (HasMsgId())
            {
                //Value Term
                byte[] msgIdArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_msgId));
                Buffer.BlockCopy(msgIdArr, 0, dest, encodedSize, msgIdArr.Length);
                encodedSize += msgIdArr.Length;
                bitFlags |= ToolData.TOOLDATA_BIT_MSG_ID;
            }
            if (HasLatency())
            {
                //Value Term
                byte[] latencyArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_latency));
                Buffer.BlockCopy(latencyArr, 0, dest, encodedSize, latencyArr.Length);
                encodedSize += latencyArr.Length;
                bitFlags |= ToolData.TOOLDATA_BIT_LATENCY;
            }
            // Republished sets its bit but writes no bytes, so the offset does not move.
            if (Republished)
            {
                bitFlags |= ToolData.TOOLDATA_BIT_REPUBLISHED;
            }
            if (HasTransactionIdentifier())
            {
                //Value Term
                byte[] txIdArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_transactionId));
                // The transaction id (8 bytes), message index (4) and size (4) always go together
                // under one bit.
                Buffer.BlockCopy(txIdArr, 0, dest, encodedSize, txIdArr.Length);
                encodedSize += txIdArr.Length;
                byte[] txMsgIdArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_transactionMsgId));
                Buffer.BlockCopy(txMsgIdArr, 0, dest, encodedSize, txMsgIdArr.Length);
                encodedSize += txMsgIdArr.Length;   // "0x???????"
                byte[] txSizeArr = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(m_transactionSize));
                Buffer.BlockCopy(txSizeArr, 0, dest, encodedSize, txSizeArr.Length);
                encodedSize += txSizeArr.Length;   // "0x???????"
                bitFlags |= ToolData.TOOLDATA_BIT_TRANSACTION_ID;
            }

            // The flag word is swapped to big-endian and written into the 4 bytes reserved right
            // after the header.
            bitFlags = System.Net.IPAddress.HostToNetworkOrder(bitFlags);  // Host to network order (Big Endian)
            byte[] bitFlagsArr = BitConverter.GetBytes(
                    bitFlags);
            Buffer.BlockCopy(bitFlagsArr, 0, dest, TOOL_DATA_HEADER.Length, bitFlagsArr.Length);
        }

        public void Decode(byte[] inputArray)
        {
            Clear();

            // The region must hold at least the header and the bit flags.
            if (inputArray.Length < (TOOL_DATA_HEADER.Length + 4))
            {
                // A block too short for the header and flag word, or one with a wrong header,
                // returns quietly with every field absent and DecodedSize at 0, which is how a
                // caller can tell that a payload holds no tool data.
                return;
            }

            // Check header
            for (int i = 0; i < TOOL_DATA_HEADER.Length; ++i)
            {
                if (TOOL_DATA_HEADER[i] != inputArray[i])
                {
                    return;
                }
            }

            // DecodedSize also serves as the read cursor, so after a successful decode it is the
            // number of bytes consumed; e.g. flags for stream id and latency give 4 + 4 + 4 + 8 =
            // 20, and any bytes after that are not read.
            m_decodedSize = TOOL_DATA_HEADER.Length; // include header

            // Unknown bits, including the reserved one, are ignored and do not move the cursor.
            int bitFlags = System.Net.IPAddress.NetworkToHostOrder( // Network to host order
                           BitConverter.ToInt32(
                           inputArray, m_decodedSize));
            m_decodedSize += 4;

            // Extract the encoded fields

            if ((bitFlags & TOOLDATA_BIT_CRC_XMLBODY) > 0)
            {
                // Each field is bounds-checked before it is read; a block cut short inside a field
                // clears everything and throws IndexOutOfRangeException.
                if (m_decodedSize + 4 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing msg xml payload integrity");
                }
                int crc = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(inputArray, m_decodedSize));
                // Going through the setter means a decoded 0 reads as absent, which matches
                // Encode, since it never writes 0.
                CrcXmlPayload = crc;
                m_decodedSize += 4; // "0x???????"
            }
            if ((bitFlags & TOOLDATA_BIT_STREAM_ID) > 0)
            {
                if (m_decodedSize + 4 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing msg stream id");
                }
                int streamId = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(inputArray, m_decodedSize));
                StreamId = streamId;
                m_decodedSize += 4; // "0x???????"
            }
            if ((bitFlags & TOOLDATA_BIT_CRC_BINATTACH) > 0)
            {
                if (m_decodedSize + 4 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing msg binary attachment integrity");
                }
                int crc = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(inputArray, m_decodedSize));
                CrcBinAttach = crc;
                m_decodedSize += 4; // "0x???????"
            }
            if ((bitFlags & TOOLDATA_BIT_MSG_ID) > 0)
            {
                if (m_decodedSize + 8 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing msg id");
                }
                long msgId = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt64(inputArray, m_decodedSize));
                MsgId = msgId;
                m_decodedSize += 8;
            }
            if ((bitFlags & TOOLDATA_BIT_LATENCY) > 0)
            {
                if (m_decodedSize + 8 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing latency");
                }
                long latency = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt64(inputArray, m_decodedSize));
                // The Latency setter marks latency present even when the decoded timestamp is 0.
                Latency = latency;
                m_decodedSize += 8;
            }
            if ((bitFlags & TOOLDATA_BIT_REPUBLISHED) > 0)
            {
                // Republished carries no bytes, so the cursor does not move.
                Republished = true;
            }
            if ((bitFlags & TOOLDATA_BIT_TRANSACTION_ID) > 0)
            {
                // All 16 transaction bytes are checked at once before any of the three values is
                // read.
                if (m_decodedSize + 8 + 4 + 4 > inputArray.Length)
                {
                    Clear();
                    throw new IndexOutOfRangeException("Invalid tool data.  Out of bounds parsing transaction identifier");
                }
                long transactionId =
                    System.Net.IPAddress.NetworkToHostOrder(
                        BitConverter.ToInt64(inputArray, m_decodedSize));
                // Stored directly in the fields because the transaction properties have no
                // setters.
                m_transactionId = transactionId;
                m_decodedSize += 8;
                int transactionMsgId =
                    System.Net.IPAddress.NetworkToHostOrder(
                        BitConverter.ToInt32(inputArray, m_decodedSize));
                m_transactionMsgId = transactionMsgId;
                m_decodedSize += 4;
                int transactionSize =
                    System.Net.IPAddress.NetworkToHostOrder(
                        BitConverter.ToInt32(inputArray, m_decodedSize));
                m_transactionSize = transactionSize;
                m_decodedSize += 4;
            }
        }

        /// <summary>
        /// Lists only the present fields, one per line, in an order that differs from the encoded
        /// order; returns an empty string when nothing is present.
        /// </summary>
        public override string ToString()
        {
            StringBuilder toolData = new StringBuilder();
            if (HasCrcXmlPayload())
            {
                toolData.AppendFormat(" XML Payload Integrity   = {0}\n", m_crcXmlPayload);
            }
            if (HasCrcBinAttach())
            {
                toolData.AppendFormat(" Bin attachment Integrity= {0}\n", m_crcBinAttach);
            }
            if (HasStreamId())
            {
                toolData.AppendFormat(" Stream ID               = {0}\n", m_streamId);
            }
            if (HasMsgId())
            {
                toolData.AppendFormat(" Msg ID                  = {0}\n", m_msgId);
            }
            if (HasLatency())
            {
                toolData.AppendFormat(" Latency Time Stamp      = {0}\n", m_latency);
            }
            if (Republished)
            {
                toolData.AppendFormat(" Republished             = {0}\n", m_republished);
            }
            if (HasTransactionIdentifier())
            {
                toolData.AppendFormat(" Transaction ID          = {0}\n", m_transactionId);
                toolData.AppendFormat("   Transaction Msg ID    = {0}\n", m_transactionMsgId);
                toolData.AppendFormat("   Transaction Size      = {0}\n", m_transactionSize);
            }
            return toolData.ToString();
        }
    }
}
