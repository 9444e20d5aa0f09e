/*
 * Progress and outcome states, including in-progress, success, error and skipped.
 */
namespace VelviNex.BuildTool.Core.Models
{
    public enum StatusResult
    {
        None,
        InProgress,
        Success,
        Error,
        Skipped
    }
}
