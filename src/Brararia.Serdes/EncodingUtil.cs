/*
 * Turns a configuration value into an Encoding, accepting either a charset name or an Encoding
 * instance, and reports anything else as an ArgumentException.
 */
using System;
using System.Text;

namespace Brararia.Serdes
{
    internal static class EncodingUtil
    {
        public static Encoding GetEncoding(object encodingValue)
        {
            var stringValue = encodingValue as string;
            if (stringValue != null)
            {
                try
                {
                    return Encoding.GetEncoding(stringValue);
                }
                catch (ArgumentException ex)
                {
                    // Wraps the framework's error for an unknown charset name so the message names
                    // the rejected value.
                    throw new ArgumentException("Unsupported charset encoding " + stringValue, ex);
                }
            }

            if (encodingValue is Encoding resultEncoding)
            {
                return resultEncoding;
            }

            throw new ArgumentException("Unsupported charset encoding type: " + encodingValue.GetType().Name);
        }
    }
}
