/*
 * How a data source authenticates; each member has a Description attribute holding its display
 * text.
 */
using System.ComponentModel;

namespace VelviNex.BuildTool.Core.Models.Steps
{
    public enum DataSourceCredentialsType
    {
        [Description("Integrated")]
        Integrated,
        [Description("Windows credentials")]
        Windows,
        [Description("Database credentials")]
        Database,
        [Description("No credentials")]
        None
    }
}
