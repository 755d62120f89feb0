using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class WithArtifactItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Manage all the versions of an artifact in the registry.
        /// </summary>
        public VersionsRequestBuilder Versions { get
        {
                return new VersionsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new WithArtifactItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithArtifactItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}", pathParameters)
        {
        }
    }
}
