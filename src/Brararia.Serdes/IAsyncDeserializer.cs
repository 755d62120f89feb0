using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.Serdes
{
    /// <summary>
    /// Async deserializer interface.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    public interface IAsyncDeserializer<T>
    {
        /// <summary>
        /// Configure deserializer.
        /// </summary>
        /// <param name="properties">Properties</param>
        void Configure(IDictionary<string, object> properties);

        /// <summary>
        /// Deserialize the object asynchronously.
        /// </summary>
        /// <param name="destinationName">The destination name.</param>
        /// <param name="payload">The payload to deserialize.</param>
        /// <param name="headers">Headers.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>The deserialized message.</returns>
        Task<T> DeserializeAsync(string destinationName, ReadOnlyMemory<byte> payload,
            IDictionary<string, object> headers = null,
            CancellationToken token = default(CancellationToken));
    }
} 
