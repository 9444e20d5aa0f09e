/*
 * Two modes, install and uninstall, that set which way an operation runs.
 */
namespace VelviNex.BuildTool.Core.Models.Steps
{
    public enum InstallationMode
    {
        Install,
        Uninstall,
    }
}
