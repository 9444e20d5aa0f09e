using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets device options for .mhtml output format (MHTML4.0).
    /// </summary>
    /// <remarks>
    /// The MHTML output can also be obtained by using a web browser's Save As
    /// functionality to save a report as a web archive (single file) HTML report.
    /// </remarks>
    public class WebArchiveRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets whether JavaScript is to be included in the rendered document.
        /// </summary>
        public bool? JavaScript { get; set; }

        /// <summary>
        /// Gets or sets whether the output is compliant with Outlook 2007.
        /// Applicable when using MHTML format only. The document produced contains a single virtual carriage
        /// return for each HTML line break.
        /// </summary>
        public bool? OutlookCompat { get; set; }

        /// <summary>
        /// Gets or sets whether an MHTML fragment is created in place of a full MHTML document.
        /// </summary>
        public bool? MHtmlFragment { get; set; }

        /// <summary>
        /// Gets or sets how data visualizations (charts, gauges and maps) are fitted when inside a tablix.
        /// </summary>
        public DataVisualizationFitBehavior? DataVisualizationFitSizing { get; set; }

        /// <summary>
        /// Gets name of the MHTML rendering format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "MHTML"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only values that were set are sent.
            var dictionary = new Dictionary<string, string>();

            if (JavaScript.HasValue) { dictionary.Add("JavaScript", (JavaScript.Value ? "true" : "false")); }
            if (OutlookCompat.HasValue) { dictionary.Add("OutlookCompat", (OutlookCompat.Value ? "true" : "false")); }
            // Each name becomes an XML element of the device info, so it holds no space.
            if (MHtmlFragment.HasValue) { dictionary.Add("MHTMLFragment", (MHtmlFragment.Value ? "true" : "false")); }
            // The enum is sent by its member name.
            if (DataVisualizationFitSizing.HasValue) { dictionary.Add("DataVisualizationFitSizing", DataVisualizationFitSizing.Value.ToString()); }

            return dictionary;
        }
    }
}
