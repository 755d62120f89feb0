using System;
using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;

namespace Brararia.SchemaRegistry.Serdes.Core
{
    /// <summary>
    /// What serializers and deserializers share: settings and a schema resolver.
    /// </summary>
    /// <typeparam name="S">Schema type</typeparam>
    /// <typeparam name="T">Value type</typeparam>
    public abstract class AbstractSerde<S, T> : IDisposable
    {
        private DefaultSchemaResolver<S, T>? _resolver;

        /// <summary>
        /// The serde settings read by the last Configure call.
        /// </summary>
        protected SerdeProperties Properties { get; private set; } = null!;

        /// <summary>
        /// The schema resolver made by Configure.
        /// </summary>
        protected ISchemaResolver<S, T> Resolver => _resolver ?? throw new InvalidOperationException(GetType().Name + " has not been configured");

        /// <summary>
        /// Reads the settings (see <see cref="SerdePropertyKeys"/>) and makes a new schema
        /// resolver; subclasses call <see cref="SetSchemaParser"/> afterwards.
        /// </summary>
        public virtual void Configure(IDictionary<string, object?> properties)
        {
            Properties = SerdeProperties.FromDictionary(properties);
            var resolver = new DefaultSchemaResolver<S, T>();
            resolver.Configure(properties);
            _resolver?.Dispose();
            _resolver = resolver;
        }

        /// <summary>
        /// Sets the parser the resolver reads schemas with.
        /// </summary>
        protected void SetSchemaParser(ISchemaParser<S> parser)
        {
            Resolver.SchemaParser = parser;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _resolver?.Dispose();
            }
        }

        /// <summary>
        /// Disposes the resolver and its registry client.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
