using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Base of the models that only the group, branch and rule builders name. The serdes never
    /// call those operations, so these models map no fields: every field read is kept in
    /// AdditionalData and written back from it.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public abstract class AdditionalDataModel : IAdditionalDataHolder, IParsable
    {
        /// <summary>Every field of the body.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            return new Dictionary<string, Action<IParseNode>>();
        }

        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteAdditionalData(AdditionalData);
        }
    }

    /// <summary>
    /// A page of groups.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class GroupSearchResults : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static GroupSearchResults CreateFromDiscriminatorValue(IParseNode parseNode) => new GroupSearchResults();
    }

    /// <summary>
    /// Metadata of a group.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class GroupMetaData : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static GroupMetaData CreateFromDiscriminatorValue(IParseNode parseNode) => new GroupMetaData();
    }

    /// <summary>
    /// Request body that creates a group.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateGroup : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static CreateGroup CreateFromDiscriminatorValue(IParseNode parseNode) => new CreateGroup();
    }

    /// <summary>
    /// A page of branches.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class BranchSearchResults : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static BranchSearchResults CreateFromDiscriminatorValue(IParseNode parseNode) => new BranchSearchResults();
    }

    /// <summary>
    /// Metadata of a branch.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class BranchMetaData : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static BranchMetaData CreateFromDiscriminatorValue(IParseNode parseNode) => new BranchMetaData();
    }

    /// <summary>
    /// Request body that creates a branch.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateBranch : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static CreateBranch CreateFromDiscriminatorValue(IParseNode parseNode) => new CreateBranch();
    }

    /// <summary>
    /// The configuration of a rule.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class Rule : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static Rule CreateFromDiscriminatorValue(IParseNode parseNode) => new Rule();
    }

    /// <summary>
    /// Request body that adds a rule.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class CreateRule : AdditionalDataModel
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        public static CreateRule CreateFromDiscriminatorValue(IParseNode parseNode) => new CreateRule();
    }
}
