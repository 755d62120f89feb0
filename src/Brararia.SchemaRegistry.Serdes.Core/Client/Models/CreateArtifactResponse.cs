using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Response to the creation of an artifact; the artifact's own metadata is kept in AdditionalData.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateArtifactResponse : IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>The version created or found.</summary>
        public VersionMetaData? Version { get; set; }

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static CreateArtifactResponse CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new CreateArtifactResponse();
        }

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                {"version", n => { Version = n.GetObjectValue<VersionMetaData>(VersionMetaData.CreateFromDiscriminatorValue); } },
            };
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<VersionMetaData>("version", Version);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
