using System.Runtime.Serialization;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// What to do when an artifact to create already exists.
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public enum IfArtifactExists
    {
        [EnumMember(Value = "FAIL")]
        FAIL,

        [EnumMember(Value = "CREATE_VERSION")]
        CREATE_VERSION,

        [EnumMember(Value = "FIND_OR_CREATE_VERSION")]
        FIND_OR_CREATE_VERSION,
    }
}
