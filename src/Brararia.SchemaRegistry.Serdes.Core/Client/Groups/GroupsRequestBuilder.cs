using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups
{
    /// <summary>
    /// Builds and executes requests for operations under \groups
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class GroupsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.groups.item collection
        /// </summary>
        public WithGroupItemRequestBuilder this[string position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("groupId", position);
                return new WithGroupItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new GroupsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public GroupsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups{?limit*,offset*,order*,orderby*}", pathParameters)
        {
        }

        /// <summary>
        /// Instantiates a new GroupsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public GroupsRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups{?limit*,offset*,order*,orderby*}", rawUrl)
        {
        }

        /// <summary>
        /// Returns a paginated list of all groups.  This operation may return any of the following error responses: 500
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<GroupSearchResults> GetAsync(Action<RequestConfiguration<GroupsRequestBuilderGetQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            RequestInformation requestInfo = ToGetRequestInformation(requestConfiguration);
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> ();
            errorMapping.Add("500", ProblemDetails.CreateFromDiscriminatorValue);
            return await RequestAdapter.SendAsync<GroupSearchResults>(requestInfo, GroupSearchResults.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a new group and returns the metadata of the new group.  This operation may return any of the following error responses: 409, 500
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<GroupMetaData> PostAsync(CreateGroup body, Action<RequestConfiguration<DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default)
        {
#pragma warning disable CA1062
            if(body == null)
                throw new ArgumentNullException(nameof(body));
#pragma warning restore CA1062
            RequestInformation requestInfo = ToPostRequestInformation(body, requestConfiguration);
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> ();
            errorMapping.Add("409", ProblemDetails.CreateFromDiscriminatorValue);
            errorMapping.Add("500", ProblemDetails.CreateFromDiscriminatorValue);
            return await RequestAdapter.SendAsync<GroupMetaData>(requestInfo, GroupMetaData.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Defines available query parameters to configure the request. Refer to other properties of this class for more information.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        public class GroupsRequestBuilderGetQueryParameters 
        {
            /// <summary>
            /// The limit parameter
            /// </summary>
            [QueryParameter("limit")]
            public int? Limit { get; set; }
            /// <summary>
            /// The offset parameter
            /// </summary>
            [QueryParameter("offset")]
            public int? Offset { get; set; }
            /// <summary>
            /// The order parameter
            /// </summary>
            [Obsolete("This property is deprecated, use OrderAsSortOrder instead")]
            [QueryParameter("order")]
            public string Order { get; set; }
            /// <summary>
            /// The order parameter
            /// </summary>
            [QueryParameter("order")]
            public SortOrder? OrderAsSortOrder { get; set; }
            /// <summary>
            /// The orderby parameter
            /// </summary>
            [Obsolete("This property is deprecated, use OrderbyAsGroupSortBy instead")]
            [QueryParameter("orderby")]
            public string Orderby { get; set; }
            /// <summary>
            /// The orderby parameter
            /// </summary>
            [QueryParameter("orderby")]
            public GroupSortBy? OrderbyAsGroupSortBy { get; set; }
        }
        /// <summary>
        /// Returns a paginated list of all groups.  This operation may return any of the following error responses: 500
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToGetRequestInformation(Action<RequestConfiguration<GroupsRequestBuilderGetQueryParameters>> requestConfiguration = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }

        /// <summary>
        /// Creates a new group and returns the metadata of the new group.  This operation may return any of the following error responses: 409, 500
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToPostRequestInformation(CreateGroup body, Action<RequestConfiguration<DefaultQueryParameters>> requestConfiguration = default)
        {
#pragma warning disable CA1062
            if(body == null)
                throw new ArgumentNullException(nameof(body));
#pragma warning restore CA1062
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }

        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <returns>Returns a <see cref="GroupsRequestBuilder"/></returns>
        public GroupsRequestBuilder WithUrl(string rawUrl) {
            return new GroupsRequestBuilder(rawUrl, RequestAdapter);
        }

        /// <summary>
        /// Configuration for the request such as headers, query parameters, and middleware options.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        public class GroupsRequestBuilderGetRequestConfiguration : RequestConfiguration<GroupsRequestBuilderGetQueryParameters>
        {
        }

        /// <summary>
        /// Configuration for the request such as headers, query parameters, and middleware options.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        public class GroupsRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        {
        }
    }
}
