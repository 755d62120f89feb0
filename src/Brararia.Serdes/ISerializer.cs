using System.Collections.Generic;

namespace Brararia.Serdes
{
    /// <summary>
    /// Serializer.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    public interface ISerializer<in T>
    {
        /// <summary>
        /// Configure serializer.
        /// </summary>
        /// <param name="properties">Properties.</param>
        void Configure(IDictionary<string, object> properties);

        /// <summary>
        /// Serialize the object.
        /// </summary>
        /// <param name="destinationName">The topic.</param>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="headers">The headers to use for message serialization.</param>
        /// <returns>The serialized message.</returns>
        byte[] Serialize(string destinationName, T obj, IDictionary<string, object> headers = null);
    }
} 
