using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Search.Versions
{
    /// <summary>
    /// Builds and executes requests for operations under \search\versions
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class VersionsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new VersionsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public VersionsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/search/versions{?artifactId*,artifactType*,canonical*,contentId*,globalId*,groupId*,limit*,order*,orderby*,version*}", pathParameters)
        {
        }

        /// <summary>
        /// Returns the artifact versions that match the given filters.  This operation may return any of the following error responses: 500
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<VersionSearchResults?> GetAsync(Action<RequestConfiguration<VersionsRequestBuilderGetQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            return await SendAsync(requestInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the artifact versions whose content matches the body.  This operation may return any of the following error responses: 400, 500
        /// </summary>
        /// <param name="body">The schema content to search for</param>
        /// <param name="contentType">The content type of the body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<VersionSearchResults?> PostAsync(Stream body, string contentType, Action<RequestConfiguration<VersionsRequestBuilderPostQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
#pragma warning disable CA1062
            if(body == null)
                throw new ArgumentNullException(nameof(body));
#pragma warning restore CA1062
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.SetStreamContent(body, contentType);
            return await SendAsync(requestInfo, cancellationToken).ConfigureAwait(false);
        }

        private Task<VersionSearchResults?> SendAsync(RequestInformation requestInfo, CancellationToken cancellationToken)
        {
            requestInfo.Headers.TryAdd("Accept", "application/json");
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> ();
            errorMapping.Add("400", ProblemDetails.CreateFromDiscriminatorValue);
            errorMapping.Add("500", ProblemDetails.CreateFromDiscriminatorValue);
            return RequestAdapter.SendAsync<VersionSearchResults>(requestInfo, VersionSearchResults.CreateFromDiscriminatorValue, errorMapping, cancellationToken);
        }

        /// <summary>
        /// Query parameters shared by both searches.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        public abstract class VersionsRequestBuilderQueryParameters
        {
            /// <summary>
            /// Filter by artifact ID.
            /// </summary>
            [QueryParameter("artifactId")]
            public string? ArtifactId { get; set; }
            /// <summary>
            /// Filter by group ID.
            /// </summary>
            [QueryParameter("groupId")]
            public string? GroupId { get; set; }
            /// <summary>
            /// The number of versions to return.
            /// </summary>
            [QueryParameter("limit")]
            public int? Limit { get; set; }
            /// <summary>
            /// The sort order.
            /// </summary>
            [QueryParameter("order")]
            public SortOrder? OrderAsSortOrder { get; set; }
            /// <summary>
            /// The field to sort by.
            /// </summary>
            [QueryParameter("orderby")]
            public VersionSortBy? OrderbyAsVersionSortBy { get; set; }
        }

        /// <summary>
        /// Filters of the search by metadata.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        public class VersionsRequestBuilderGetQueryParameters : VersionsRequestBuilderQueryParameters
        {
            /// <summary>
            /// Filter by version.
            /// </summary>
            [QueryParameter("version")]
            public string? Version { get; set; }
            /// <summary>
            /// Filter by global ID.
            /// </summary>
            [QueryParameter("globalId")]
            public long? GlobalId { get; set; }
            /// <summary>
            /// Filter by content ID.
            /// </summary>
            [QueryParameter("contentId")]
            public long? ContentId { get; set; }
        }

        /// <summary>
        /// Filters of the search by content.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        public class VersionsRequestBuilderPostQueryParameters : VersionsRequestBuilderQueryParameters
        {
            /// <summary>
            /// The artifact type of the content.
            /// </summary>
            [QueryParameter("artifactType")]
            public string? ArtifactType { get; set; }
            /// <summary>
            /// Whether the content is compared in canonical form.
            /// </summary>
            [QueryParameter("canonical")]
            public bool? Canonical { get; set; }
        }
    }
}
