using Brararia.SchemaRegistry.Serdes.Core;

namespace Brararia.SchemaRegistry.Serdes.Avro
{
    /// <summary>
    /// Constructor is protected; the class only holds the configuration key constants.
    /// </summary>
    public class AvroPropertyKeys : SerdePropertyKeys
    {
        protected AvroPropertyKeys()
        {
        }

        /// <summary>
        /// Encoding type sets the serializer and deserializer type of encoding to use:
        ///
        /// - Avro Binary Encoding (default)
        /// - Avro JSON Encoding
        /// </summary>
        public const string EncodingType = "brararia.avro.encoding";
        
        /// <summary>
        /// Record type specifies the type of record the serde should produce for each message. There are two
        /// types:
        ///
        /// - Generic Records (default)
        /// - Specific Records
        /// </summary>
        public const string RecordType = "brararia.avro.record-type";
    }
}
