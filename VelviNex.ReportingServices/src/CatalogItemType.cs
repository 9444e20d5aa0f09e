/*
 * Names the kinds of catalog item; an unset value defaults to Unknown.
 */
namespace VelviNex.ReportingServices
{
	public enum CatalogItemType
	{
		Unknown,
		Component,
		DataSource,
		Folder,
		Model,
		LinkedReport,
		Report,
		Resource,
		DataSet,
		Site,
		MobileReport
	}
}
