using System;
using System.Collections.Generic;
using System.Threading;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item {
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\rules\{ruleType}
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class WithRuleTypeItemRequestBuilder : global::Microsoft.Kiota.Abstractions.BaseRequestBuilder {
        /// <summary>
        /// Instantiates a new WithRuleTypeItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithRuleTypeItemRequestBuilder(global::System.Collections.Generic.Dictionary<string, object> pathParameters, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/rules/{ruleType}", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new WithRuleTypeItemRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithRuleTypeItemRequestBuilder(string rawUrl, global::Microsoft.Kiota.Abstractions.IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/rules/{ruleType}", rawUrl) {
        }
        /// <summary>
        /// Deletes a rule from an artifact.  This results in the rule no longer applying for this artifact.  If this is the only rule configured for the artifact, this is the same as deleting all rules and will result in the global rules (if any) being used for the artifact.
        /// </summary>
        /// <returns>A Task</returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task DeleteAsync(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // This is built through the public request method, so callers inspecting that request
            // see exactly what is sent.
            var requestInfo = ToDeleteRequestInformation(requestConfiguration);
            // Only 404 and 500 are mapped to ProblemDetails for this single-rule delete.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // No body is read on success. ConfigureAwait(false) avoids resuming on the caller's
            // synchronization context, so blocking callers do not deadlock.
            await RequestAdapter.SendNoContentAsync(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns information about a single rule configured for an artifact.  This is useful when you want to know what the rule does.  Rules may be configured per-artifact or they may be configured globally.  This operation shows the configuration for both types of rule.  The configuration just shows the name of the rule and its configuration properties.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule> GetAsync(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            // A missing rule type or artifact surfaces as a 404 ProblemDetails rather than as a
            // null result.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // The response is deserialized through Rule's discriminator factory, which decides the
            // concrete instance created.
            return await RequestAdapter.SendAsync(requestInfo, global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Updates the configuration of a rule.  The configuration of the rule is specific to the rule type, but always requires the rule type to be set (i.e. it doesn't change).
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        public async global::System.Threading.Tasks.Task<global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule> PutAsync(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default, CancellationToken cancellationToken = default) {
            // The body is checked before delegating, so the exception names body and comes from
            // the method the caller called.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = ToPutRequestInformation(body, requestConfiguration);
            // Unlike adding a rule, an update maps only 404 and 500. A 400 or 409 response is not
            // parsed into ProblemDetails here.
            var errorMapping = new Dictionary<string, global::Microsoft.Kiota.Abstractions.Serialization.ParsableFactory<global::Microsoft.Kiota.Abstractions.Serialization.IParsable>>
            {
                { "404", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
                { "500", global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.ProblemDetails.CreateFromDiscriminatorValue },
            };
            // The rule returned is the one the service sends back, deserialized fresh, not the
            // body object that was passed in.
            return await RequestAdapter.SendAsync(requestInfo, global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Deletes a rule from an artifact.  This results in the rule no longer applying for this artifact.  If this is the only rule configured for the artifact, this is the same as deleting all rules and will result in the global rules (if any) being used for the artifact.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToDeleteRequestInformation(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            // ruleType, groupId and artifactId come from PathParameters and are placed into the
            // template only at send time. The simple {ruleType} expansion percent-encodes reserved
            // characters in the value.
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.DELETE, UrlTemplate, PathParameters);
            // Configuration runs first so that caller headers are in place before the default
            // Accept is offered.
            requestInfo.Configure(requestConfiguration);
            // TryAdd adds the default only when no Accept header exists yet. JSON is requested so
            // error bodies parse as ProblemDetails even though success has no body.
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Returns information about a single rule configured for an artifact.  This is useful when you want to know what the rule does.  Rules may be configured per-artifact or they may be configured globally.  This operation shows the configuration for both types of rule.  The configuration just shows the name of the rule and its configuration properties.
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToGetRequestInformation(global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.GET, UrlTemplate, PathParameters);
            // Caller configuration is applied before the Accept default, which therefore never
            // replaces a caller-set value.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Updates the configuration of a rule.  The configuration of the rule is specific to the rule type, but always requires the rule type to be set (i.e. it doesn't change).
        /// </summary>
        /// <returns>A <see cref="global::Microsoft.Kiota.Abstractions.RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public global::Microsoft.Kiota.Abstractions.RequestInformation ToPutRequestInformation(global::Brararia.SchemaRegistry.Serdes.Core.Client.Models.Rule body, global::System.Action<global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters>> requestConfiguration = default) {
            // A null body cannot be serialized, so it is rejected before any request object is
            // created.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = new global::Microsoft.Kiota.Abstractions.RequestInformation(global::Microsoft.Kiota.Abstractions.Method.PUT, UrlTemplate, PathParameters);
            // Configuration is applied before the content is set, so caller headers are in place
            // first.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The payload is serialized with the adapter's "application/json" writer. Building
            // fails here if the adapter has no writer registered for that type.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder WithUrl(string rawUrl) {
            // The rule type and every other path parameter held by this builder are dropped, so
            // rawUrl must already name the exact rule.
            return new global::Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Rules.Item.WithRuleTypeItemRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Deletes a rule from an artifact.  This results in the rule no longer applying for this artifact.  If this is the only rule configured for the artifact, this is the same as deleting all rules and will result in the global rules (if any) being used for the artifact.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class WithRuleTypeItemRequestBuilderDeleteRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
        /// <summary>
        /// Returns information about a single rule configured for an artifact.  This is useful when you want to know what the rule does.  Rules may be configured per-artifact or they may be configured globally.  This operation shows the configuration for both types of rule.  The configuration just shows the name of the rule and its configuration properties.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class WithRuleTypeItemRequestBuilderGetRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
        /// <summary>
        /// Updates the configuration of a rule.  The configuration of the rule is specific to the rule type, but always requires the rule type to be set (i.e. it doesn't change).
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        public class WithRuleTypeItemRequestBuilderPutRequestConfiguration : global::Microsoft.Kiota.Abstractions.RequestConfiguration<global::Microsoft.Kiota.Abstractions.DefaultQueryParameters> {
        }
    }
}
