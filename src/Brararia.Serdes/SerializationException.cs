using System;

namespace Brararia.Serdes
{
    /// <summary>
    /// Serialization/Deserialization exception
    /// </summary>
    public class SerializationException : Exception
    {
        /// <summary>
        /// Exception constructor.
        /// </summary>
        public SerializationException()
        {
        }

        /// <summary>
        /// Exception constructor.
        /// </summary>
        public SerializationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Exception constructor.
        /// </summary>
        public SerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
} 
