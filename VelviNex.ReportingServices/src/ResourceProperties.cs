/*
 * Holds the resource MIME type property name, spelled MIMEType in its value.
 */
namespace VelviNex.ReportingServices
{
	public static class ResourceProperties
	{
		public const string MimeType = "MIMEType";
	}
}
