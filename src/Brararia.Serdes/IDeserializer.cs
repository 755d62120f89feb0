using System;
using System.Collections.Generic;

namespace Brararia.Serdes
{
    /// <summary>
    /// Deserializer interface.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    public interface IDeserializer<out T>
    {
        /// <summary>
        /// Configure deserializer.
        /// </summary>
        /// <param name="properties">Properties</param>
        void Configure(IDictionary<string, object> properties);

        /// <summary>
        /// Deserialize the object.
        /// </summary>
        /// <param name="destinationName">The destination name.</param>
        /// <param name="payload">The payload to deserialize.</param>
        /// <param name="headers">Headers.</param>
        /// <returns>The deserialized message.</returns>
        T Deserialize(string destinationName, ReadOnlySpan<byte> payload,
            IDictionary<string, object> headers = null);
    }
} 
