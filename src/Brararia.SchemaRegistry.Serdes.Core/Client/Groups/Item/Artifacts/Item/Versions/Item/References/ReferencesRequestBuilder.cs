using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item.Versions.Item.References
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts\{artifactId}\versions\{versionExpression}\references
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ReferencesRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new ReferencesRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ReferencesRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts/{artifactId}/versions/{versionExpression}/references", pathParameters)
        {
        }

        /// <summary>
        /// Returns the artifact references of the artifact version.  This operation may return any of the following error responses: 404, 500
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<List<ArtifactReference>?> GetAsync(Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> ();
            errorMapping.Add("404", ProblemDetails.CreateFromDiscriminatorValue);
            errorMapping.Add("500", ProblemDetails.CreateFromDiscriminatorValue);
            return (await RequestAdapter.SendCollectionAsync<ArtifactReference>(requestInfo, ArtifactReference.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false))?.AsList();
        }
    }
}
