/*
 * Byte-backed flag telling whether an entry holds a literal value or an expression.
 */
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models.Steps;
using VelviNex.BuildTool.Core.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    public enum ExpressionValueType : byte
    {
        Value,
        Expression
    }
}
