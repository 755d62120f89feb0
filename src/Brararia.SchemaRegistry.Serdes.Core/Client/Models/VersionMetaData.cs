using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Identifiers of an artifact version.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class VersionMetaData : IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>The group ID.</summary>
        public string? GroupId { get; set; }
        /// <summary>The artifact ID.</summary>
        public string? ArtifactId { get; set; }
        /// <summary>The version.</summary>
        public string? Version { get; set; }
        /// <summary>The version name.</summary>
        public string? Name { get; set; }
        /// <summary>The global ID of the version.</summary>
        public long? GlobalId { get; set; }
        /// <summary>The ID of the version's content.</summary>
        public long? ContentId { get; set; }

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static VersionMetaData CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new VersionMetaData();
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
                {"globalId", n => { GlobalId = n.GetLongValue(); } },
                {"contentId", n => { ContentId = n.GetLongValue(); } },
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
            writer.WriteLongValue("globalId", GlobalId);
            writer.WriteLongValue("contentId", ContentId);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
