/*
 * Lists auto-fit settings; an unset field defaults to False, not Default.
 */
using VelviNex.ReportingServices;


namespace VelviNex.ReportingServices.RenderFormats
{
    public enum AutoFitBehavior
    {
        False,
        True,
        Never,
        Default
    }
}
