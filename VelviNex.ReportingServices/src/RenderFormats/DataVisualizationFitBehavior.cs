/*
 * Two fit modes; an unset field defaults to Approximate, the first member.
 */
using VelviNex.ReportingServices;


namespace VelviNex.ReportingServices.RenderFormats
{
    public enum DataVisualizationFitBehavior
    {
        Approximate,
        Exact
    }
}
