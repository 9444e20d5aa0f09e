using VelviNex.ReportingServices;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Determines the visibility of a Report Parameter.
    /// </summary>
    public enum ReportParameterVisibility
    {
        /// <summary>
        /// The Parameter's Visibility is whatever the Parameter's value is. This value has no effect on the Parameter's visibility.
        /// </summary>
        Default,

        /// <summary>
        /// The Parameter is hidden.
        /// </summary>
        Hidden,

        /// <summary>
        /// The parameter is visible and flush with the left-hand side of the <see cref="!:https://learn.microsoft.com/en-us/sql/reporting-services/report-server-parameters-web-pane-report-builder?view=sql-server-ver16">report parameter pane</see>.
        /// </summary>
        Visible,

        /// <summary>
        /// The parameter is visible and indented to the right from the left-hand edge of the <see cref="!:https://learn.microsoft.com/en-us/sql/reporting-services/report-server-parameters-web-pane-report-builder?view=sql-server-ver16">report parameter pane</see>.
        /// </summary>
        Collapsed
    }
}
