using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids.GlobalIds.Item;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Ids.GlobalIds
{
    /// <summary>
    /// Builds and executes requests for operations under \ids\globalIds
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class GlobalIdsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.ids.globalIds.item collection
        /// </summary>
        /// <param name="position">Global identifier of an artifact version</param>
        public WithGlobalItemRequestBuilder this[long position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("globalId", position);
                return new WithGlobalItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new GlobalIdsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public GlobalIdsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids/globalIds", pathParameters)
        {
        }
    }
}
