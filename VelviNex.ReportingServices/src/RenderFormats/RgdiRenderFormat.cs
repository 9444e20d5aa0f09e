using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets device options for Reporting Services Reports Generation Data Interface.
    /// </summary>
    public class RgdiRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets a page number to run in the report.
        /// </summary>
        public int? Page { get; set; }

        /// <summary>
        /// Gets or sets a RGDI version.
        /// </summary>
        public string RgdiVersion { get; set; }

        /// <summary>
        /// Gets the name of the RGDI render format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "RGDI"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only values that were set are sent.
            var dictionary = new Dictionary<string, string>();

            if (Page.HasValue) { dictionary.Add("Page", Page.Value.ToString()); }
            // The server option is spelled "RGDIVersion", not the property name.
            if (RgdiVersion != null) { dictionary.Add("RGDIVersion", RgdiVersion); }

            return dictionary;
        }
    }
}
