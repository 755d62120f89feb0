using System.Runtime.Serialization;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Field that version search results are sorted by.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public enum VersionSortBy
    {
        [EnumMember(Value = "globalId")]
        GlobalId,
    }
}
