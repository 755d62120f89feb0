using Microsoft.Kiota.Abstractions.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules {
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\rules
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class RulesRequestBuilder : global::Microsoft.Kiota.Abstractions.BaseRequestBuilder {
        /// <summary>Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.groups.item.artifacts.item.rules.item collection</summary>
        /// <param name="position">The type of rule (BACKWARD, FORWARD, or FULL)</param>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder"/></returns>
        public global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder this[string position] {
            get {
                // The parent's path parameters are copied into a new dictionary before ruleType is
                // added. This builder keeps its own groupId and artifactId, and each indexer call
                // yields an independent child. The collection initializer calls Add, so if the
                // copied parameters already hold a "ruleType" key, this throws ArgumentException
                // instead of replacing the value.
                return new global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder(new global::System.Collections.Generic.Dictionary<string, object>(PathParameters) { { "ruleType", position } }, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new RulesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public RulesRequestBuilder(global::System.Collections.Generic.Dictionary<string, object> pathParameters, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/rules", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new RulesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public RulesRequestBuilder(string rawUrl, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/rules", rawUrl) {
        }
        /// <summary>
        /// Deletes all rules from the artifact.  This results in there being no rules configured for the artifact (artifact-specific rules).
        /// </summary>
        /// <returns>A Task</returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task DeleteAsync(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // The request is built through the same public method callers can use on their own, so
            // a request inspected beforehand matches the one that is sent.
            var requestInfo = ToDeleteRequestInformation(requestConfiguration);
            // Only a 404 or 500 response is read into ProblemDetails. A failing status not listed
            // here is not mapped to that model.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // No body is read on success. ConfigureAwait(false) keeps the continuation off the
            // caller's synchronization context, so a caller that blocks on the returned task does
            // not deadlock.
            await RequestAdapter.SendNoContentAsync(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns a list of all rules that are configured for the given artifact.  The names of the rules are returned, one per JSON array element.  To get full details of the rules, use the _Get rule configuration_ operation for each rule separately.
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.List<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.RuleType>"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::System.Nullable<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.RuleType>>> GetAsync(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // The query parameters are the empty DefaultQueryParameters type, so configuration can
            // only add headers and options to this request.
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // The adapter may return null instead of a collection, and the null-conditional passes
            // that null through rather than calling AsList on it. Entries are nullable RuleType
            // values, so callers must check both the list and each element.
            return (await RequestAdapter.SendPrimitiveCollectionAsync<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.RuleType?>(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false))?.AsList();
        }
        /// <summary>
        /// Adds a rule to the list of configured rules for the given artifact.
        /// </summary>
        /// <returns>A Task</returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task PostAsync(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.CreateRule body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // The body is checked here as well as in ToPostRequestInformation. The
            // ArgumentNullException then comes from the method the caller invoked, before any
            // request is built.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Adding is the only operation in this builder that also maps 400 and 409. A rejected
            // or conflicting rule therefore arrives as ProblemDetails rather than as an unmapped
            // failure.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "400", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "409", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // The response body is discarded. Callers who need the stored rule must fetch it
            // through the rule-type item builder.
            await RequestAdapter.SendNoContentAsync(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Deletes all rules from the artifact.  This results in there being no rules configured for the artifact (artifact-specific rules).
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToDeleteRequestInformation(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            // The URL template is not expanded here. groupId and artifactId from PathParameters
            // are filled in when the adapter sends the request. Because the template uses
            // {+baseurl}, slashes in the base URL stay unescaped.
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.DELETE, UrlTemplate, PathParameters);
            // Configuration is applied before the Accept header. TryAdd leaves an existing header
            // alone, so an Accept value set by the caller wins over the default below.
            requestInfo.Configure(requestConfiguration);
            // JSON is accepted even though a successful delete returns no body, so that error
            // responses can be parsed as ProblemDetails.
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Returns a list of all rules that are configured for the given artifact.  The names of the rules are returned, one per JSON array element.  To get full details of the rules, use the _Get rule configuration_ operation for each rule separately.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToGetRequestInformation(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            // This only builds the request and never sends it. Callers can adjust it before
            // passing it to an adapter themselves.
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            // As with delete, a caller-supplied Accept header set during configuration is kept
            // because TryAdd does not overwrite it.
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Adds a rule to the list of configured rules for the given artifact.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToPostRequestInformation(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.CreateRule body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            // A null body cannot be serialized into the JSON payload, so it is rejected before any
            // request object exists.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.POST, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is written with the serializer the adapter's serialization factory provides
            // for "application/json". If no writer is registered for that type, building the
            // request fails here rather than at send time.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.RulesRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.RulesRequestBuilder WithUrl(string rawUrl) {
            // Any groupId, artifactId or other path parameter held by this builder is dropped, so
            // rawUrl must already be the full rules URL.
            return new global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.RulesRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Deletes all rules from the artifact.  This results in there being no rules configured for the artifact (artifact-specific rules).
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class RulesRequestBuilderDeleteRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
        /// <summary>
        /// Returns a list of all rules that are configured for the given artifact.  The names of the rules are returned, one per JSON array element.  To get full details of the rules, use the _Get rule configuration_ operation for each rule separately.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class RulesRequestBuilderGetRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
        /// <summary>
        /// Adds a rule to the list of configured rules for the given artifact.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class RulesRequestBuilderPostRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
    }
}
