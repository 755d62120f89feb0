using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// A version found by a search; it carries the same identifiers as <see cref="VersionMetaData"/>.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public class SearchedVersion : VersionMetaData
    {
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new SearchedVersion CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new SearchedVersion();
        }
    }
}
