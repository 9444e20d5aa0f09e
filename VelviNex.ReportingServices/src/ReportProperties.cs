/*
 * Collects string constants naming report properties such as language, processing timeout,
 * execution date and data source readiness; each value repeats its field name.
 */
namespace VelviNex.ReportingServices
{
	/// <summary>
	/// Const values are copied into callers when compiled, so edits need those callers rebuilt.
	/// </summary>
	public static class ReportProperties
	{
        public const string Language = "Language";
        public const string ReportProcessingTimeout = "ReportProcessingTimeout";
        public const string ExecutionDate = "ExecutionDate";
        public const string CanRunUnattended = "CanRunUnattended";
        public const string HasParameterDefaultValues = "HasParameterDefaultValues";
        public const string HasDataSourceCredentials = "HasDataSourceCredentials";
        public const string IsSnapshotExecution = "IsSnapshotExecution";
        public const string HasScheduleReadyDataSources = "HasScheduleReadyDataSources";
    }
}
