/*
 * Lists HTML versions; an unset field defaults to Html32, the first member.
 */
using VelviNex.ReportingServices;

namespace VelviNex.ReportingServices.RenderFormats
{
    public enum HtmlVersion
    {
        Html32,
        Html40,
        Html5
    }
}
