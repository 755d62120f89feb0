using System.Runtime.Serialization;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// Sort order of search results.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public enum SortOrder
    {
        [EnumMember(Value = "asc")]
        Asc,

        [EnumMember(Value = "desc")]
        Desc,
    }
}
