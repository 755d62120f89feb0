using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts.Item;
using Brararia.SchemaRegistry.Serdes.Core.Client.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Groups.Item.Artifacts
{
    /// <summary>
    /// Builds and executes requests for operations under \groups\{groupId}\artifacts
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ArtifactsRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the Brararia.SchemaRegistry.Serdes.Core.Client.groups.item.artifacts.item collection
        /// </summary>
        /// <param name="position">The artifact ID.</param>
        public WithArtifactItemRequestBuilder this[string position] { get
        {
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                urlTplParams.Add("artifactId", position);
                return new WithArtifactItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new ArtifactsRequestBuilder and sets the default values.
        /// </summary>
        /// <param name="pathParameters">The raw url or the Url template parameters for the request.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ArtifactsRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/groups/{groupId}/artifacts{?canonical*,ifExists*}", pathParameters)
        {
        }

        /// <summary>
        /// Creates a new artifact with its first version; ifExists says what happens when the artifact already exists.  This operation may return any of the following error responses: 400, 409, 500
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public async Task<CreateArtifactResponse?> PostAsync(CreateArtifact body, Action<RequestConfiguration<ArtifactsRequestBuilderPostQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
#pragma warning disable CA1062
            if(body == null)
                throw new ArgumentNullException(nameof(body));
#pragma warning restore CA1062
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> ();
            errorMapping.Add("400", ProblemDetails.CreateFromDiscriminatorValue);
            errorMapping.Add("409", ProblemDetails.CreateFromDiscriminatorValue);
            errorMapping.Add("500", ProblemDetails.CreateFromDiscriminatorValue);
            return await RequestAdapter.SendAsync<CreateArtifactResponse>(requestInfo, CreateArtifactResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Defines available query parameters to configure the request. Refer to other properties of this class for more information.
        /// </summary>
        [GeneratedCode("Kiota", "1.0.0")]
        public class ArtifactsRequestBuilderPostQueryParameters 
        {
            /// <summary>
            /// Whether the content is compared in canonical form when finding an existing version.
            /// </summary>
            [QueryParameter("canonical")]
            public bool? Canonical { get; set; }
            /// <summary>
            /// What to do when the artifact already exists.
            /// </summary>
            [QueryParameter("ifExists")]
            public IfArtifactExists? IfExistsAsIfArtifactExists { get; set; }
        }
    }
}
