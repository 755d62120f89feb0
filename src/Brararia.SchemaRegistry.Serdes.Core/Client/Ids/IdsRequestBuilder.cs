using Microsoft.Kiota.Abstractions;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids.ContentIds;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids.GlobalIds;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Ids
{
    /// <summary>
    /// Builds and executes requests for operations under \ids
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class IdsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Content by content id.
        /// </summary>
        public ContentIdsRequestBuilder ContentIds { get
        {
                return new ContentIdsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Content by the global id of an artifact version.
        /// </summary>
        public GlobalIdsRequestBuilder GlobalIds { get
        {
                return new GlobalIdsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new IdsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public IdsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids", pathParameters)
        {
        }
    }
}
