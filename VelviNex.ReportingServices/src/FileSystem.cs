/*
 * Maps between file extensions and report item types. CreateReportItem picks a type from a file
 * name, and GetDefaultExtension gives the extension used when an item is written out.
 */
using System;
using System.Linq;
using VelviNex.ReportingServices.Models;

namespace VelviNex.ReportingServices
{
	public static class FileSystem
	{
		public static readonly string[] ReportExtensions = { ".rdl" };
		public static readonly string[] DataSourceExtensions = { ".rds" };
		public static readonly string[] DataSetExtensions = { ".rsd" };
		public static readonly string[] MobileReportExtensions = { ".rsmobile" };

		/// <summary>
		/// Creates an appropriate ReportItem class based on its file name.
		/// </summary>
		public static ReportItemBase CreateReportItem(string filePathOrExtension)
		{
			// GetExtension keeps the dot, so "Q1.RDL" gives ".RDL". That matches ".rdl" below
			// because every comparison ignores case.
			var extension = System.IO.Path.GetExtension(filePathOrExtension);

			if (ReportExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
				return new Report();
			if (DataSourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
				return new DataSource();
			if (DataSetExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
				return new DataSet();
			if (MobileReportExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
				return new MobileReport();
			// Any other extension, including none, becomes a Resource whose MIME type is looked up
			// from the extension, defaulting to application/octet-stream.
			return new Resource
			{
				MimeType = ApacheMimeTypes.GetMimeTypeOrDefault(extension, "application/octet-stream"),
			};
		}

		public static string GetDefaultExtension(ReportItemBase reportItem)
		{
			if (reportItem == null)
				throw new ArgumentNullException(nameof(reportItem));

			switch (reportItem)
			{
				case Report _:
					// The first entry of each extension array is the default for that type.
					return ReportExtensions[0];
				case DataSource _:
					return DataSourceExtensions[0];
				case DataSet _:
					return DataSetExtensions[0];
				case MobileReport _:
					return MobileReportExtensions[0];
				case Resource resource:
					// Resources keep the extension of their own name, which may be empty.
					return System.IO.Path.GetExtension(resource.Name);
			}

			// Other item types get no extension, and GetEntryPath then appends nothing.
			return null;
		}
	}
}
