/*
 * Holds one folder property-name constant, whose value equals its field name.
 */
namespace VelviNex.ReportingServices
{
	public static class FolderProperties
	{
		public const string Reserved = "Reserved";
	}
}
