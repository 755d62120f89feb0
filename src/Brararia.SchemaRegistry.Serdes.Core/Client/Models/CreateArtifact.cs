using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Request body that creates an artifact with its first version.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateArtifact : IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>The artifact ID.</summary>
        public string? ArtifactId { get; set; }
        /// <summary>The artifact type, such as AVRO or JSON.</summary>
        public string? ArtifactType { get; set; }
        /// <summary>The first version of the artifact.</summary>
        public CreateVersion? FirstVersion { get; set; }

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static CreateArtifact CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new CreateArtifact();
        }

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                {"artifactId", n => { ArtifactId = n.GetStringValue(); } },
                {"artifactType", n => { ArtifactType = n.GetStringValue(); } },
                {"firstVersion", n => { FirstVersion = n.GetObjectValue<CreateVersion>(CreateVersion.CreateFromDiscriminatorValue); } },
            };
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("artifactId", ArtifactId);
            writer.WriteStringValue("artifactType", ArtifactType);
            writer.WriteObjectValue<CreateVersion>("firstVersion", FirstVersion);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
