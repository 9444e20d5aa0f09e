/*
 * Kinds of source an expression can take its value from.
 */
namespace VelviNex.BuildTool.Core
{
    public enum ExpressionType
    {
        None,
        Parameter,
        File,
        FilePath,
        PowerShell,
        SqlScript,
        Context,
    }
}
