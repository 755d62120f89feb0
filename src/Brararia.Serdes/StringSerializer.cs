/*
 * Encodes strings to bytes with UTF-8 by default; Configure may replace the encoding from its
 * property key via EncodingUtil, and later Serialize calls use it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brararia.Serdes
{
    /// <inheritdoc />
    public class StringSerializer : ISerializer<string>
    {
        /// <summary>
        /// String encoding property.
        /// </summary>
        public const string BrarariaSerializerStringEncoding = "brararia.serializer.string.encoding";

        /// <summary>
        /// Serializer encoding.
        /// </summary>
        private Encoding _encoding = Encoding.UTF8;

        public void Configure(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties", "properties must not be null");
            }

            // Absent or null entries leave the existing encoding in place; an unsupported value
            // throws ArgumentException from EncodingUtil and keeps the old one.
            if (!properties.TryGetValue(BrarariaSerializerStringEncoding, out var encodingValue) ||
                encodingValue == null)
            {
                return;
            }

            _encoding = EncodingUtil.GetEncoding(encodingValue);
        }

        public byte[] Serialize(string destinationName, string data, IDictionary<string, object> headers = null)
        {
            // Null input maps to a null result, while an empty string still yields an empty array.
            if (data == null)
            {
                return null;
            }

            return _encoding.GetBytes(data);
        }
    }
} 
