using System.Runtime.Serialization;
using System.CodeDom.Compiler;
namespace Brararia.SchemaRegistry.Serdes.Core.Client.Models
{
    /// <summary>
    /// The type of a rule (BACKWARD, FORWARD, or FULL).
    /// </summary>
    [GeneratedCode("Kiota", "1.0.0")]
    public enum RuleType
    {
        [EnumMember(Value = "BACKWARD")]
        BACKWARD,

        [EnumMember(Value = "FORWARD")]
        FORWARD,

        [EnumMember(Value = "FULL")]
        FULL,
    }
}
