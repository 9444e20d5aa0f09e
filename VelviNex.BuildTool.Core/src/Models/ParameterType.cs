/*
 * Input kinds a parameter can take, including password and hidden entries.
 */
namespace VelviNex.BuildTool.Core.Models
{
    public enum ParameterType
    {
        String,
        Password,
        Integer,
        Decimal,
        Boolean,
        Code,
        Hidden,
    }
}
