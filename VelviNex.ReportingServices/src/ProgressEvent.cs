using VelviNex.ReportingServices;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Being a struct, a default instance has zero progress, a null Message and IsWarning false.
    /// </summary>
    public struct ProgressEvent
    {
        /// <summary>
        /// The progress of the current step from 0 to 100
        /// </summary>
        public int CurrentProgress;

        /// <summary>
        /// The progress of the overall process
        /// </summary>
        public int OverallProgress;

        /// <summary>
        /// Message to display
        /// </summary>
        public string Message;

        /// <summary>
        /// Marks this message as a warning rather than ordinary progress.
        /// </summary>
        public bool IsWarning;
    }
}
