using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions.Item.Content;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions.Item.References;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\versions\{versionExpression}
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class WithVersionExpressionItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// The content of the artifact version.
        /// </summary>
        public ContentRequestBuilder Content { get
        {
                return new ContentRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// The references of the artifact version.
        /// </summary>
        public ReferencesRequestBuilder References { get
        {
                return new ReferencesRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new WithVersionExpressionItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithVersionExpressionItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/versions/{versionExpression}", pathParameters)
        {
        }
    }
}
