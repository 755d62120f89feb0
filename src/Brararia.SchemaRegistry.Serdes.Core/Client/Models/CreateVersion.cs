using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// A version to create.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateVersion : IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>The version; when null the registry numbers it.</summary>
        public string? Version { get; set; }
        /// <summary>The version name.</summary>
        public string? Name { get; set; }
        /// <summary>The content of the version.</summary>
        public VersionContent? Content { get; set; }

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static CreateVersion CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new CreateVersion();
        }

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                {"version", n => { Version = n.GetStringValue(); } },
                {"name", n => { Name = n.GetStringValue(); } },
                {"content", n => { Content = n.GetObjectValue<VersionContent>(VersionContent.CreateFromDiscriminatorValue); } },
            };
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("version", Version);
            writer.WriteStringValue("name", Name);
            writer.WriteObjectValue<VersionContent>("content", Content);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
