using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids.ContentHashes.Item;
using System.CodeDom.Compiler;
using System.Collections.Generic;
#pragma warning disable CS0618
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Ids.ContentHashes
{
    /// <summary>
    /// Manages the collection of content entities for this Registry. Content entities are
    /// uploaded via the 'POST /ids/contentIds' operation or created implicitly via
    /// operations such as 'POST /groups/{groupId}/artifacts'.  Multiple artifacts may
    /// all share the same content.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ContentHashesRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.ids.contentHashes.item collection
        /// </summary>
        public WithContentHashItemRequestBuilder this[string position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("contentHash", position);
                return new WithContentHashItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new ContentHashesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ContentHashesRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids/contentHashes", pathParameters)
        {
        }

        /// <summary>
        /// Instantiates a new ContentHashesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ContentHashesRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids/contentHashes", rawUrl)
        {
        }
    }
}
#pragma warning restore CS0618
