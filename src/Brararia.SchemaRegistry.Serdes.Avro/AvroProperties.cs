/*
 * Reads the Avro options, encoding and record type, from a configuration dictionary, and converts
 * encodings to and from their header strings. Instances come only from FromDictionary. GetDefaults
 * supplies Binary and GenericRecord as defaults, and LoadFromConfig reads both settings through
 * the two string maps.
 */
using System;
using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core;

namespace Brararia.SchemaRegistry.Serdes.Avro
{
    /// <summary>
    /// Property container for AvroSerdes consisting of keys and values stored
    /// inside a Dictionary&lt;string, object&gt;.
    /// 
    /// Api consumers may use this class to specify AvroSerde specific options to
    /// SchemaSerializer&lt;T&gt; and SchemaDeserializer&lt;T&gt;
    /// </summary>
    public class AvroProperties : SerdeProperties
    {
        public enum AvroEncoding
        {
            /// <summary>
            /// Encode the avro message in binary format
            /// </summary>
            Binary,
            /// <summary>
            /// Encode the avro message in json format
            /// </summary>
            Json
        }

        public enum AvroRecordType
        {
            GenericRecord,
            SpecificRecord
        }

        private AvroEncoding _encodingType; 
        private AvroRecordType _recordType;

        /// <summary>
        /// Keys are compared case-sensitively, which is the dictionary's default comparer. The same
        /// map parses both configuration strings and incoming header values.
        /// </summary>
        private static readonly Dictionary<string, AvroEncoding> AvroEncodingMap = new Dictionary<string, AvroEncoding>
        {
            { "BINARY", AvroEncoding.Binary },
            { "JSON", AvroEncoding.Json }
        };

        private static readonly Dictionary<string, AvroRecordType> AvroRecordTypeMap = new Dictionary<string, AvroRecordType>
        {
            { "GENERIC_RECORD", AvroRecordType.GenericRecord },
            { "SPECIFIC_RECORD", AvroRecordType.SpecificRecord }
        };
        
        /// <summary>
        /// Inverse of the encoding map: Json gives "JSON", which TryGetAvroEncodingFromHeaderValue
        /// turns back into Json, so the serializer's header round-trips to the deserializer.
        /// </summary>
        internal static string AvroEncodingToHeaderValue(AvroEncoding encoding)
        {
            switch (encoding)
            {
                case AvroEncoding.Binary:
                    return "BINARY";
                case AvroEncoding.Json:
                    return "JSON";
                default:
                    throw new System.InvalidOperationException($"Unsupported {nameof(AvroEncoding)}: {encoding}");
            }
        }

        internal static bool TryGetAvroEncodingFromHeaderValue(string value, out AvroEncoding encoding)
        {
            return AvroEncodingMap.TryGetValue(value, out encoding);
        }

        /// <summary>
        /// The base defaults are kept and the two Avro keys are added, so an empty configuration
        /// yields Binary encoding and GenericRecord.
        /// </summary>
        protected override IDictionary<string, object> GetDefaults()
        {
            IDictionary<string, object> defaults = base.GetDefaults();
            defaults[AvroPropertyKeys.EncodingType] = AvroEncoding.Binary;
            defaults[AvroPropertyKeys.RecordType] = AvroRecordType.GenericRecord;
            return defaults;
        }

        protected override void LoadFromConfig()
        {
            base.LoadFromConfig();
            _encodingType = GetEnum(AvroPropertyKeys.EncodingType, AvroEncodingMap);
            _recordType = GetEnum(AvroPropertyKeys.RecordType, AvroRecordTypeMap);
        }

        protected AvroProperties(IDictionary<string, object> configuration) : base(configuration)
        {
        }
        
        /// <summary>
        /// The constructor is protected, so callers get instances from here, where Initialize runs
        /// before the object is returned.
        /// </summary>
        public static AvroProperties FromDictionary(IDictionary<string, object> configuration)
        {
            var props = new AvroProperties(configuration);
            props.Initialize();
            return props;
        }

        public AvroEncoding GetEncodingType()
        {
            return _encodingType;
        }

        public AvroRecordType GetRecordType()
        {
            return _recordType;
        }
    }
}
