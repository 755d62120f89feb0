using System.Runtime.Serialization;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Field that group search results are sorted by.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public enum GroupSortBy
    {
        [EnumMember(Value = "groupId")]
        GroupId,
    }
}
