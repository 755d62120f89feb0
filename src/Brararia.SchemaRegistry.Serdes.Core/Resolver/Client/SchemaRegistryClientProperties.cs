using System.Security.Cryptography.X509Certificates;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client
{
    /// <summary>
    /// Settings of the registry client, taken from <see cref="SchemaResolverProperties"/>.
    /// </summary>
    internal class SchemaRegistryClientProperties
    {
        public string? RegistryUrl { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool ValidateCertificate { get; set; }
        public bool ValidateCertificateHostname { get; set; }
        public X509Certificate2Collection? TrustStore { get; set; }
        public bool FindLatest { get; set; }
        public bool NetworkTraceEnabled { get; set; }
        public int NetworkTraceMaxLogSize { get; set; }

        /// <summary>
        /// No setting sets the two body flags, so they default to true and a network trace shows
        /// the bodies.
        /// </summary>
        public bool LogRequestBodies { get; set; } = true;
        public bool LogResponseBodies { get; set; } = true;
    }
}
