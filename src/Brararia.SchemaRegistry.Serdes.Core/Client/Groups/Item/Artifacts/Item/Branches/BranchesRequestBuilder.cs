using System;
using System.Collections.Generic;
using System.Threading;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches {
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\branches
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class BranchesRequestBuilder : global::Microsoft.Kiota.Abstractions.BaseRequestBuilder {
        /// <summary>Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.groups.item.artifacts.item.branches.item collection</summary>
        /// <param name="position">The id of a branch.</param>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.Item.WithBranchItemRequestBuilder"/></returns>
        public global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.Item.WithBranchItemRequestBuilder this[string position] {
            get {
                // The parent's path parameters are copied into a new dictionary before branchId is
                // added, so this builder is not changed by indexing. Add is used, so a "branchId"
                // key already present in the copied parameters throws ArgumentException.
                return new global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.Item.WithBranchItemRequestBuilder(new global::System.Collections.Generic.Dictionary<string, object>(PathParameters) { { "branchId", position } }, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new BranchesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public BranchesRequestBuilder(global::System.Collections.Generic.Dictionary<string, object> pathParameters, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/branches{?limit*,offset*}", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new BranchesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public BranchesRequestBuilder(string rawUrl, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/branches{?limit*,offset*}", rawUrl) {
        }
        /// <summary>
        /// Returns a paginated list of all branches available for an artifact. The result set is paginated using the `limit` and `offset` query parameters.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchSearchResults"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchSearchResults> GetAsync(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder.BranchesRequestBuilderGetQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // Limit and Offset from the configuration end up in the template's {?limit*,offset*}
            // part. For example, Limit 20 and Offset 40 ask for the third page of twenty branches.
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            // Only 404 and 500 are mapped to ProblemDetails when listing branches.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // One call returns one page. Callers walk further pages by raising Offset by Limit
            // each time, for example 0, 20, 40 with a limit of 20.
            return await RequestAdapter.SendAsync(requestInfo, global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchSearchResults.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Create a new branch for an artifact.  A branch is like a stream of versions.  The initial list of versions in the branch is provided in the request body as a list of version expressions.  A branch can be thought of as a virtual artifact.  Once created, the branch can be treated like any other artifact and be used to fetch content or ammend new versions.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchMetaData"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchMetaData> PostAsync(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.CreateBranch body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // The body is checked here as well as in ToPostRequestInformation, so the
            // ArgumentNullException comes from the method the caller called.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Creating a branch maps 409 as well as 404 and 500, so a conflicting create arrives
            // as ProblemDetails. A 400 response is not mapped here.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "409", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // The created branch's metadata is returned as the service sends it back, not as the
            // body that was passed in.
            return await RequestAdapter.SendAsync(requestInfo, global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.BranchMetaData.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns a paginated list of all branches available for an artifact. The result set is paginated using the `limit` and `offset` query parameters.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToGetRequestInformation(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder.BranchesRequestBuilderGetQueryParameters>> requestConfiguration = default) {
            // Query values are not placed into the URL here. A property left null is omitted, so
            // setting only Limit to 20 yields just "?limit=20".
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.GET, UrlTemplate, PathParameters);
            // Configuration copies Limit and Offset under the names given by their QueryParameter
            // attributes, "limit" and "offset". Renaming a property does not change the query
            // name.
            requestInfo.Configure(requestConfiguration);
            // TryAdd keeps an Accept header the caller set during configuration. Otherwise JSON is
            // requested so both results and ProblemDetails parse.
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Create a new branch for an artifact.  A branch is like a stream of versions.  The initial list of versions in the branch is provided in the request body as a list of version expressions.  A branch can be thought of as a virtual artifact.  Once created, the branch can be treated like any other artifact and be used to fetch content or ammend new versions.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToPostRequestInformation(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.CreateBranch body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.POST, UrlTemplate, PathParameters);
            // The POST takes only DefaultQueryParameters, so no limit or offset is sent even
            // though the shared template declares them.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The payload is serialized with the adapter's "application/json" writer. Building
            // fails here if the adapter has none registered.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder WithUrl(string rawUrl) {
            // Path parameters and any Limit or Offset set later are ignored, so a raw URL must
            // carry its own query string for paging.
            return new global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Returns a paginated list of all branches available for an artifact. The result set is paginated using the `limit` and `offset` query parameters.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class BranchesRequestBuilderGetQueryParameters {
            /// <summary>The number of artifacts to return.</summary>
            [Microsoft.Kiota.Abstractions.QueryParameter("limit")]
            public int? Limit { get; set; }
            /// <summary>The number of artifacts to skip before starting to collect the result set.</summary>
            [Microsoft.Kiota.Abstractions.QueryParameter("offset")]
            public int? Offset { get; set; }
        }
        /// <summary>
        /// Returns a paginated list of all branches available for an artifact. The result set is paginated using the `limit` and `offset` query parameters.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class BranchesRequestBuilderGetRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Branches.BranchesRequestBuilder.BranchesRequestBuilderGetQueryParameters> {
        }
        /// <summary>
        /// Create a new branch for an artifact.  A branch is like a stream of versions.  The initial list of versions in the branch is provided in the request body as a list of version expressions.  A branch can be thought of as a virtual artifact.  Once created, the branch can be treated like any other artifact and be used to fetch content or ammend new versions.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class BranchesRequestBuilderPostRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
    }
}
