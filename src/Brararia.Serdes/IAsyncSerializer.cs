using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.Serdes
{
    /// <summary>
    /// Async serializer.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    public interface IAsyncSerializer<in T>
    {
        /// <summary>
        /// Configure serializer.
        /// </summary>
        /// <param name="properties">Properties.</param>
        void Configure(IDictionary<string, object> properties);

        /// <summary>
        /// Serialize the object asynchronously.
        /// </summary>
        /// <param name="destinationName">The topic.</param>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="headers">The headers to use for message serialization.</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>The serialized message.</returns>
        Task<byte[]> SerializeAsync(string destinationName, T obj,
            IDictionary<string, object> headers = null,
            CancellationToken token = default(CancellationToken));
    }
} 
