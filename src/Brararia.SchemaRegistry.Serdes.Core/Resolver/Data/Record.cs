using System;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Data
{
    /// <summary>
    /// An data holder of passed in <see cref="IRecord{T}"/> and <see cref="IMetadata"/>.
    /// </summary>
    internal class Record<T> : IRecord<T>
    {
        internal Record(IMetadata metadata, T value)
        {
            // Metadata is required because the strategies resolve artifacts from its destination
            // name. The value itself may be null or default.
            Metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
            Value = value;
        }

        /// <inheritdoc/>
        public IMetadata Metadata { get; }
        /// <inheritdoc/>
        public T Value { get; }
    }
}
