using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets device options for Excel.
    /// </summary>
    public class ExcelRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets whether to display a document map that shows the main headings in the report.
        /// </summary>
        /// <remarks>
        /// The default is False, which means a document map is included.
        /// In some versions of Excel, including a document map can cause some nesting issues with the rows.
        /// </remarks>
        public bool? OmitDocumentMap { get; set; }

        /// <summary>
        /// Gets or sets whether to include formulas whenever you create a group in a report,
        /// or omit formulas and output values only in the Excel file.
        /// </summary>
        public bool? OmitFormulas { get; set; }

        /// <summary>
        /// Gets or sets whether page headers are output, or if a page break
        /// is inserted in the middle of the data.
        /// </summary>
        public bool? SimplePageHeaders { get; set; }

        /// <summary>
        /// Gets the name of the Excel render format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "EXCEL"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only flags that were given a value are sent. A null flag is omitted so the server
            // default applies.
            var dictionary = new Dictionary<string, string>();

            if (OmitDocumentMap.HasValue) { dictionary.Add("OmitDocumentMap", (OmitDocumentMap.Value ? "true" : "false")); }
            if (OmitFormulas.HasValue) { dictionary.Add("OmitFormulas", (OmitFormulas.Value ? "true" : "false")); }
            if (SimplePageHeaders.HasValue) { dictionary.Add("SimplePageHeaders", (SimplePageHeaders.Value ? "true" : "false")); }

            return dictionary;
        }
    }
}
