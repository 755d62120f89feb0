/*
 * Decodes byte payloads into strings with UTF-8 by default; Configure may swap in another encoding
 * resolved through EncodingUtil, and later Deserialize calls use it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brararia.Serdes
{
    public class StringDeserializer : IDeserializer<string>
    {
        /// <summary>
        /// Deserializer string encoding property key.
        /// </summary>
        public const string BrarariaDeserializerStringEncoding = "brararia.deserializer.string.encoding";

        /// <summary>
        /// String encoding.
        /// </summary>
        private Encoding _encoding = Encoding.UTF8;

        public void Configure(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties", "properties must not be null");
            }

            // A missing key or null value keeps the current encoding, whether the UTF-8 default or
            // one set by an earlier call.
            if (!properties.TryGetValue(BrarariaDeserializerStringEncoding, out var encodingValue) ||
                encodingValue == null)
            {
                return;
            }

            _encoding = EncodingUtil.GetEncoding(encodingValue);
        }

        public string Deserialize(string destinationName, ReadOnlySpan<byte> payload,
            IDictionary<string, object> headers = null)
        {
            // An empty payload yields an empty string without touching the encoding.
            if (payload.IsEmpty)
            {
                return string.Empty;
            }

            return _encoding.GetString(payload.ToArray());
        }
    }
} 
