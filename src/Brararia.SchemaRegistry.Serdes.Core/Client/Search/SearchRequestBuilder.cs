using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Search.Versions;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Search
{
    /// <summary>
    /// Builds and executes requests for operations under \search
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class SearchRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Search for versions in the registry.
        /// </summary>
        public VersionsRequestBuilder Versions { get
        {
                return new VersionsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new SearchRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public SearchRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/search", pathParameters)
        {
        }
    }
}
