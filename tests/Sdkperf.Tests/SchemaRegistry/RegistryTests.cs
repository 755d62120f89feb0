using System;
using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core;
using global::SchemaRegistry;

namespace Sdkperf.Tests.SchemaRegistry
{
    /// <summary>
    /// Base of the tests run against the registry stand-in, started for each test on a free
    /// loopback port.
    /// </summary>
    public abstract class RegistryTests : IDisposable
    {
        protected readonly RegistryServer server = RegistryServer.Start("http://127.0.0.1:0");

        public virtual void Dispose() => server.Dispose();

        /// <summary>
        /// Serde settings pointing at the registry, with no wait between request attempts so that
        /// failures come quickly, and then these settings.
        /// </summary>
        protected Dictionary<string, object> Props(params (string Key, object Value)[] settings)
        {
            var props = new Dictionary<string, object>
            {
                [SerdePropertyKeys.RegistryUrl] = server.RegistryUrl,
                [SerdePropertyKeys.RequestAttemptBackoffMs] = 0,
            };
            foreach (var (key, value) in settings)
            {
                props[key] = value;
            }
            return props;
        }
    }
}
