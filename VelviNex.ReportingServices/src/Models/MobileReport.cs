/*
 * Models a mobile report as a container of child catalog items, which is opened in the report
 * manager rather than read from an XML definition.
 */
using Microsoft.ReportingServices.ReportService2010;

namespace VelviNex.ReportingServices.Models
{
    public class MobileReport : FolderBase
    {
        public override string RenderCommand
        {
            get { return "mobilereport"; }
        }

        public override bool IsDefinitionXml
        {
            get { return false; }
        }

        public override bool RenderInReportManager
        {
            get { return true; }
        }

        public MobileReport()
            : base(CatalogItemType.MobileReport)
        {
        }

        public MobileReport(CatalogItem baseItem)
            : base(baseItem)
        {

        }
    }
}
