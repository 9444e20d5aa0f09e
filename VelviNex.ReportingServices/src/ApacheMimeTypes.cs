using HeyRed.Mime;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Looks up MIME types in Apache's mime.types list.
    /// </summary>
    internal static class ApacheMimeTypes
    {
        private const string UnknownMimeType = "application/octet-stream";

        /// <summary>
        /// Gets the MIME type of a file extension, or the default when the list has none for it.
        /// </summary>
        public static string GetMimeTypeOrDefault(string extension, string defaultMimeType)
        {
            var mimeType = MimeTypesMap.GetMimeType(extension ?? string.Empty);
            return mimeType == UnknownMimeType ? defaultMimeType : mimeType;
        }
    }
}
