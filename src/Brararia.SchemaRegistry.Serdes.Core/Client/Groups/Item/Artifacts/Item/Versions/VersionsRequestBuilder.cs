using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions.Item;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\versions
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class VersionsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.groups.item.artifacts.item.versions.item collection
        /// </summary>
        /// <param name="position">A version of the artifact.</param>
        public WithVersionExpressionItemRequestBuilder this[string position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("versionExpression", position);
                return new WithVersionExpressionItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new VersionsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public VersionsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/versions", pathParameters)
        {
        }
    }
}
