// Stand-in for the messaging API's structured data: typed maps and streams (nestable) used as a
// message's payload or user property map, and text payloads.
using System.Collections.Generic;

namespace BrarariaSystems.Solclient.Messaging.SDT
{
    /// <summary>
    /// Type of a structured-data field.
    /// </summary>
    public enum SDTFieldType
    {
        BOOL,
        UINT8,
        INT8,
        UINT16,
        INT16,
        UINT32,
        INT32,
        UINT64,
        INT64,
        CHAR,
        FLOAT,
        DOUBLE,
        STRING,
        BYTEARRAY,
        DESTINATION,
        NULL,
        MAP,
        STREAM
    }

    /// <summary>
    /// One field of a map or stream.
    /// </summary>
    public interface ISDTField
    {
        /// <summary>
        /// The field's type.
        /// </summary>
        SDTFieldType Type { get; }

        /// <summary>
        /// The value, boxed as the Add call took it; a fresh cursor for MAP and STREAM, a copy for
        /// BYTEARRAY, null for NULL.
        /// </summary>
        object Value { get; }
    }

    /// <summary>
    /// A cursor over a map or stream. Every read of a container (from a message or a field) gives a
    /// new cursor, so readers on several threads do not disturb each other.
    /// </summary>
    public interface ISDTContainer
    {
        /// <summary>
        /// Moves the cursor back to the first field.
        /// </summary>
        void Rewind();

        /// <summary>
        /// True while the cursor has a field left.
        /// </summary>
        bool HasNext();

        /// <summary>
        /// Seals the container: its fields can no longer change.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A map of named fields, in the order they were first added; adding a name again replaces its
    /// value.
    /// </summary>
    public interface IMapContainer : ISDTContainer
    {
        /// <summary>Next name and field.</summary>
        KeyValuePair<string, ISDTField> GetNext();

        /// <summary>The named field, or null.</summary>
        ISDTField GetField(string name);

        /// <summary>Adds a bool.</summary>
        void AddBool(string name, bool value);

        /// <summary>Adds an unsigned 8-bit integer.</summary>
        void AddUInt8(string name, byte value);

        /// <summary>Adds a signed 8-bit integer.</summary>
        void AddInt8(string name, sbyte value);

        /// <summary>Adds an unsigned 16-bit integer.</summary>
        void AddUInt16(string name, ushort value);

        /// <summary>Adds a signed 16-bit integer.</summary>
        void AddInt16(string name, short value);

        /// <summary>Adds an unsigned 32-bit integer.</summary>
        void AddUInt32(string name, uint value);

        /// <summary>Adds a signed 32-bit integer.</summary>
        void AddInt32(string name, int value);

        /// <summary>Adds an unsigned 64-bit integer.</summary>
        void AddUInt64(string name, ulong value);

        /// <summary>Adds a signed 64-bit integer.</summary>
        void AddInt64(string name, long value);

        /// <summary>Adds a character.</summary>
        void AddChar(string name, char value);

        /// <summary>Adds a copy of the bytes.</summary>
        void AddByteArray(string name, byte[] value);

        /// <summary>Adds a float.</summary>
        void AddFloat(string name, float value);

        /// <summary>Adds a double.</summary>
        void AddDouble(string name, double value);

        /// <summary>Adds a string.</summary>
        void AddString(string name, string value);

        /// <summary>Adds a destination.</summary>
        void AddDestination(string name, IDestination value);

        /// <summary>Adds a field with no value.</summary>
        void AddNull(string name);

        /// <summary>Adds an empty nested stream and returns it for filling.</summary>
        IStreamContainer CreateStream(string name);
    }

    /// <summary>
    /// An ordered list of unnamed fields.
    /// </summary>
    public interface IStreamContainer : ISDTContainer
    {
        /// <summary>Next field.</summary>
        ISDTField GetNext();

        /// <summary>Adds a bool.</summary>
        void AddBool(bool value);

        /// <summary>Adds an unsigned 8-bit integer.</summary>
        void AddUInt8(byte value);

        /// <summary>Adds a signed 8-bit integer.</summary>
        void AddInt8(sbyte value);

        /// <summary>Adds an unsigned 16-bit integer.</summary>
        void AddUInt16(ushort value);

        /// <summary>Adds a signed 16-bit integer.</summary>
        void AddInt16(short value);

        /// <summary>Adds an unsigned 32-bit integer.</summary>
        void AddUInt32(uint value);

        /// <summary>Adds a signed 32-bit integer.</summary>
        void AddInt32(int value);

        /// <summary>Adds an unsigned 64-bit integer.</summary>
        void AddUInt64(ulong value);

        /// <summary>Adds a signed 64-bit integer.</summary>
        void AddInt64(long value);

        /// <summary>Adds a character.</summary>
        void AddChar(char value);

        /// <summary>Adds a copy of the bytes.</summary>
        void AddByteArray(byte[] value);

        /// <summary>Adds a float.</summary>
        void AddFloat(float value);

        /// <summary>Adds a double.</summary>
        void AddDouble(double value);

        /// <summary>Adds a string.</summary>
        void AddString(string value);

        /// <summary>Adds a destination.</summary>
        void AddDestination(IDestination value);

        /// <summary>Adds a field with no value.</summary>
        void AddNull();

        /// <summary>Adds an empty nested map and returns it for filling.</summary>
        IMapContainer CreateMap();
    }

    /// <summary>
    /// Structured payloads of a message. They share the binary-attachment slot: creating one replaces
    /// the attachment, and setting the attachment replaces them.
    /// </summary>
    public static class SDTUtils
    {
        /// <summary>
        /// A fresh cursor over the message's map or stream payload, or null when it has none.
        /// </summary>
        public static ISDTContainer GetContainer(IMessage message)
        {
            return (((MessageImpl)message).Payload as SdtData)?.Cursor();
        }

        /// <summary>
        /// The text payload ("" for empty text), or null when the payload is not text.
        /// </summary>
        public static string GetText(IMessage message)
        {
            return ((MessageImpl)message).Payload as string;
        }

        /// <summary>
        /// Makes the payload the given text.
        /// </summary>
        public static void SetText(IMessage message, string text)
        {
            ((MessageImpl)message).Payload = text;
        }

        /// <summary>
        /// Makes the payload an empty map and returns it for filling. The size hint is not needed.
        /// </summary>
        public static IMapContainer CreateMap(IMessage message, int sizeHint)
        {
            return (IMapContainer)Attach(message, true);
        }

        /// <summary>
        /// Makes the payload an empty stream and returns it for filling. The size hint is not needed.
        /// </summary>
        public static IStreamContainer CreateStream(IMessage message, int sizeHint)
        {
            return (IStreamContainer)Attach(message, false);
        }

        private static ISDTContainer Attach(IMessage message, bool isMap)
        {
            SdtData data = new SdtData(isMap);
            ((MessageImpl)message).Payload = data;
            return data.Cursor();
        }
    }

    /// <summary>
    /// The fields of one map or stream; stream entries have null keys. Sealed data never changes, so
    /// any number of cursors may read it at once.
    /// </summary>
    internal sealed class SdtData
    {
        internal readonly List<KeyValuePair<string, SdtField>> Entries = new List<KeyValuePair<string, SdtField>>();

        internal SdtData(bool isMap)
        {
            IsMap = isMap;
        }

        internal bool IsMap { get; }

        internal bool Sealed { get; set; }

        /// <summary>
        /// Encoded size estimate: names, strings and byte arrays by length, nested data by its own
        /// size, other values as 8 bytes.
        /// </summary>
        internal int Size
        {
            get
            {
                int size = 0;
                foreach (KeyValuePair<string, SdtField> entry in Entries)
                {
                    size += (entry.Key?.Length ?? 0) + entry.Value.Size;
                }
                return size;
            }
        }

        internal ISDTContainer Cursor()
        {
            return IsMap ? new MapContainer(this) : new StreamContainer(this);
        }

        internal int IndexOf(string name)
        {
            return Entries.FindIndex(e => e.Key == name);
        }

        internal SdtData Copy()
        {
            SdtData copy = new SdtData(IsMap) { Sealed = true };
            foreach (KeyValuePair<string, SdtField> entry in Entries)
            {
                copy.Entries.Add(new KeyValuePair<string, SdtField>(entry.Key, entry.Value.Copy()));
            }
            return copy;
        }
    }

    internal sealed class SdtField : ISDTField
    {
        // A nested SdtData, a private copy of a byte array, or an immutable value.
        private readonly object stored;

        internal SdtField(SDTFieldType type, object stored)
        {
            Type = type;
            this.stored = stored;
        }

        public SDTFieldType Type { get; }

        public object Value => stored switch
        {
            SdtData data => data.Cursor(),
            byte[] bytes => bytes.Clone(),
            _ => stored
        };

        internal int Size => stored switch
        {
            SdtData data => data.Size,
            byte[] bytes => bytes.Length,
            string text => System.Text.Encoding.UTF8.GetByteCount(text),
            _ => 8
        };

        internal SdtField Copy()
        {
            return stored is SdtData data ? new SdtField(Type, data.Copy()) : this;
        }
    }

    internal abstract class SdtCursor : ISDTContainer
    {
        protected readonly SdtData data;
        protected int position;

        protected SdtCursor(SdtData data)
        {
            this.data = data;
        }

        public void Rewind()
        {
            position = 0;
        }

        public bool HasNext()
        {
            return position < data.Entries.Count;
        }

        public void Close()
        {
            data.Sealed = true;
        }

        protected KeyValuePair<string, SdtField> Next()
        {
            return data.Entries[position++];
        }

        protected void Put(string name, SDTFieldType type, object value)
        {
            if (data.Sealed)
            {
                throw new OperationErrorException(SDKErrorSubCode.ContainerClosed, 0, "the container is closed");
            }
            KeyValuePair<string, SdtField> entry = new KeyValuePair<string, SdtField>(name, new SdtField(type, value));
            int index = data.IsMap ? data.IndexOf(name) : -1;
            if (index >= 0)
            {
                data.Entries[index] = entry;
            }
            else
            {
                data.Entries.Add(entry);
            }
        }

        protected ISDTContainer Nest(string name, bool isMap)
        {
            SdtData child = new SdtData(isMap);
            Put(name, isMap ? SDTFieldType.MAP : SDTFieldType.STREAM, child);
            return child.Cursor();
        }
    }

    internal sealed class MapContainer : SdtCursor, IMapContainer
    {
        internal MapContainer(SdtData data)
            : base(data)
        {
        }

        public KeyValuePair<string, ISDTField> GetNext()
        {
            KeyValuePair<string, SdtField> entry = Next();
            return new KeyValuePair<string, ISDTField>(entry.Key, entry.Value);
        }

        public ISDTField GetField(string name)
        {
            int index = data.IndexOf(name);
            return index < 0 ? null : data.Entries[index].Value;
        }

        public void AddBool(string name, bool value) => Put(name, SDTFieldType.BOOL, value);
        public void AddUInt8(string name, byte value) => Put(name, SDTFieldType.UINT8, value);
        public void AddInt8(string name, sbyte value) => Put(name, SDTFieldType.INT8, value);
        public void AddUInt16(string name, ushort value) => Put(name, SDTFieldType.UINT16, value);
        public void AddInt16(string name, short value) => Put(name, SDTFieldType.INT16, value);
        public void AddUInt32(string name, uint value) => Put(name, SDTFieldType.UINT32, value);
        public void AddInt32(string name, int value) => Put(name, SDTFieldType.INT32, value);
        public void AddUInt64(string name, ulong value) => Put(name, SDTFieldType.UINT64, value);
        public void AddInt64(string name, long value) => Put(name, SDTFieldType.INT64, value);
        public void AddChar(string name, char value) => Put(name, SDTFieldType.CHAR, value);
        public void AddByteArray(string name, byte[] value) => Put(name, SDTFieldType.BYTEARRAY, value?.Clone());
        public void AddFloat(string name, float value) => Put(name, SDTFieldType.FLOAT, value);
        public void AddDouble(string name, double value) => Put(name, SDTFieldType.DOUBLE, value);
        public void AddString(string name, string value) => Put(name, SDTFieldType.STRING, value);
        public void AddDestination(string name, IDestination value) => Put(name, SDTFieldType.DESTINATION, value);
        public void AddNull(string name) => Put(name, SDTFieldType.NULL, null);
        public IStreamContainer CreateStream(string name) => (IStreamContainer)Nest(name, false);
    }

    internal sealed class StreamContainer : SdtCursor, IStreamContainer
    {
        internal StreamContainer(SdtData data)
            : base(data)
        {
        }

        public ISDTField GetNext()
        {
            return Next().Value;
        }

        public void AddBool(bool value) => Put(null, SDTFieldType.BOOL, value);
        public void AddUInt8(byte value) => Put(null, SDTFieldType.UINT8, value);
        public void AddInt8(sbyte value) => Put(null, SDTFieldType.INT8, value);
        public void AddUInt16(ushort value) => Put(null, SDTFieldType.UINT16, value);
        public void AddInt16(short value) => Put(null, SDTFieldType.INT16, value);
        public void AddUInt32(uint value) => Put(null, SDTFieldType.UINT32, value);
        public void AddInt32(int value) => Put(null, SDTFieldType.INT32, value);
        public void AddUInt64(ulong value) => Put(null, SDTFieldType.UINT64, value);
        public void AddInt64(long value) => Put(null, SDTFieldType.INT64, value);
        public void AddChar(char value) => Put(null, SDTFieldType.CHAR, value);
        public void AddByteArray(byte[] value) => Put(null, SDTFieldType.BYTEARRAY, value?.Clone());
        public void AddFloat(float value) => Put(null, SDTFieldType.FLOAT, value);
        public void AddDouble(double value) => Put(null, SDTFieldType.DOUBLE, value);
        public void AddString(string value) => Put(null, SDTFieldType.STRING, value);
        public void AddDestination(IDestination value) => Put(null, SDTFieldType.DESTINATION, value);
        public void AddNull() => Put(null, SDTFieldType.NULL, null);
        public IMapContainer CreateMap() => (IMapContainer)Nest(null, true);
    }
}
