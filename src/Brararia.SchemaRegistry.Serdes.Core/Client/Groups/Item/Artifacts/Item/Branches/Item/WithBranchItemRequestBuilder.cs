using Microsoft.Kiota.Abstractions;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\branches\{branchId}
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class WithBranchItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new WithBranchItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithBranchItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/branches/{branchId}", pathParameters)
        {
        }
    }
}
