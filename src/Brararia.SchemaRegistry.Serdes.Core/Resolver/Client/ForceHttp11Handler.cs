/*
 * Sets every outgoing request to HTTP/1.1 and then hands it to the inner handler, so no other
 * protocol version is used on the wire.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client
{
    /// <summary>
    /// Sends every request as HTTP/1.1, whatever version the request adapter asked for.
    /// </summary>
    internal class ForceHttp11Handler : DelegatingHandler
    {
        public ForceHttp11Handler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Version = HttpVersion.Version11;
            // Exact policy means the send fails rather than switching to another version when
            // HTTP/1.1 cannot be used.
            request.VersionPolicy = HttpVersionPolicy.RequestVersionExact;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
