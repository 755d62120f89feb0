using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Serialization.Json;
using Brararia.SchemaRegistry.Serdes.Core.Client.Groups;
using Brararia.SchemaRegistry.Serdes.Core.Client.Ids;
using Brararia.SchemaRegistry.Serdes.Core.Client.Search;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client
{
    /// <summary>
    /// The main entry point of the registry REST client; requests go to the adapter's BaseUrl.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class RegistryClient : BaseRequestBuilder
    {
        /// <summary>
        /// Collection of the groups in the registry.
        /// </summary>
        public GroupsRequestBuilder Groups { get
        {
                return new GroupsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Access to content by its ids.
        /// </summary>
        public IdsRequestBuilder Ids { get
        {
                return new IdsRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Searches of the registry.
        /// </summary>
        public SearchRequestBuilder Search { get
        {
                return new SearchRequestBuilder(PathParameters, RequestAdapter);
            }
        }

        /// <summary>
        /// Instantiates a new RegistryClient and sets the default values.
        /// </summary>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public RegistryClient(IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}", new Dictionary<string, object>())
        {
            // Only JSON bodies are parsed or written; schema content travels as a raw stream.
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
            PathParameters.TryAdd("baseurl", RequestAdapter.BaseUrl!);
        }
    }
}
