using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids.ContentIds.Item;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
#pragma warning disable CS0618
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Ids.ContentIds
{
    /// <summary>
    /// Manages the collection of content entities for this Registry. Content entities are
    /// uploaded via the 'POST /ids/contentIds' operation or created implicitly via
    /// operations such as 'POST /groups/{groupId}/artifacts'.  Multiple artifacts may
    /// all share the same content.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ContentIdsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.ids.contentIds.item collection
        /// </summary>
        /// <param name="position">Unique identifier of the item</param>
        public WithContentItemRequestBuilder this[long position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("contentId", position);
                return new WithContentItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.ids.contentIds.item collection
        /// </summary>
        /// <param name="position">Unique identifier of the item</param>
        [Obsolete("This indexer is deprecated and will be removed in the next major version. Use the one with the typed parameter instead.")]
        public WithContentItemRequestBuilder this[string position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                if (!string.IsNullOrWhiteSpace(position)) urlTplParams.Add("contentId", position);
                return new WithContentItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new ContentIdsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ContentIdsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids/contentIds", pathParameters)
        {
        }

        /// <summary>
        /// Instantiates a new ContentIdsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ContentIdsRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/ids/contentIds", rawUrl)
        {
        }
    }
}
#pragma warning restore CS0618
