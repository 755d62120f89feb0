using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// A reference from one artifact version to another, under the name the referring schema uses.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ArtifactReference : IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>The group ID of the referenced artifact.</summary>
        public string? GroupId { get; set; }
        /// <summary>The referenced artifact ID.</summary>
        public string? ArtifactId { get; set; }
        /// <summary>The referenced version.</summary>
        public string? Version { get; set; }
        /// <summary>The name the referring schema uses.</summary>
        public string? Name { get; set; }

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static ArtifactReference CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new ArtifactReference();
        }

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                {"groupId", n => { GroupId = n.GetStringValue(); } },
                {"artifactId", n => { ArtifactId = n.GetStringValue(); } },
                {"version", n => { Version = n.GetStringValue(); } },
                {"name", n => { Name = n.GetStringValue(); } },
            };
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("groupId", GroupId);
            writer.WriteStringValue("artifactId", ArtifactId);
            writer.WriteStringValue("version", Version);
            writer.WriteStringValue("name", Name);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
