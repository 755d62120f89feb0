using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// The error body the registry returns; thrown by the request builders.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class ProblemDetails : ApiException, IAdditionalDataHolder, IParsable
    {
        /// <summary>Fields of the body not mapped to a property.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>A human-readable explanation of this occurrence of the problem.</summary>
        public string? Detail { get; set; }
        /// <summary>A short summary of the problem type.</summary>
        public string? Title { get; set; }

        /// <summary>
        /// The detail, else the title, so that a logged error says what the registry reported.
        /// </summary>
        public override string Message => Detail ?? Title ?? base.Message;

        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static ProblemDetails CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new ProblemDetails();
        }

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>
            {
                {"detail", n => { Detail = n.GetStringValue(); } },
                {"title", n => { Title = n.GetStringValue(); } },
            };
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("detail", Detail);
            writer.WriteStringValue("title", Title);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
