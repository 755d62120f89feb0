using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class WithGroupItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Manage the collection of artifacts within a single group in the registry.
        /// </summary>
        public ArtifactsRequestBuilder Artifacts { get
        {
                return new ArtifactsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new WithGroupItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithGroupItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}", pathParameters)
        {
        }
    }
}
