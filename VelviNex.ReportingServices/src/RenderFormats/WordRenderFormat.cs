using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets the device options for Word.
    /// </summary>
    public class WordRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets a value that indicates which report item should fit its contents within the page width.
        /// </summary>
        /// <remarks>
        /// The default values is 0, which means no report item is autofit. If this value is set to
        /// one of the other supported enumerations, the corresponding report item is autofit.
        /// </remarks>
        public AutoFitBehavior? AutoFit { get; set; }

        /// <summary>
        /// Gets or sets whether visibility toggles on report items within a table, matrix, or list remain intact.
        /// </summary>
        /// <remarks>
        /// By default, if a report item has its visibility toggled, the toggles are retained in the rendered output.
        /// If you want to produce a single complete document without toggle controls like plus and minus signs,
        /// specify true for the ExpandToggles option.
        /// </remarks>
        public bool? ExpandToggles { get; set; }

        /// <summary>
        /// Gets or sets whether the output fits the page width. The default value is False.
        /// </summary>
        public bool? FixedPageWidth { get; set; }

        /// <summary>
        /// Gets or sets whether the extension omits rendering any report item actions that resolve to a URL.
        /// </summary>
        public bool? OmitHyperlinks { get; set; }

        /// <summary>
        /// Gets or sets whether the extension omits rendering any report item actions that resolve to drillthrough reports.
        /// </summary>
        public bool? OmitDrillthroughs { get; set; }

        /// <summary>
        /// Gets the name of the Word render format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "WORD"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only values that were set are sent. Keys come from nameof, so renaming a property
            // changes the option name sent.
            var dictionary = new Dictionary<string, string>();

            // The enum is sent by its member name, so renaming a member changes the value sent.
            if (AutoFit.HasValue) { dictionary.Add(nameof(AutoFit), AutoFit.Value.ToString()); }
            if (ExpandToggles.HasValue) { dictionary.Add(nameof(ExpandToggles), (ExpandToggles.Value ? "true" : "false")); }
            if (FixedPageWidth.HasValue) { dictionary.Add(nameof(FixedPageWidth), (FixedPageWidth.Value ? "true" : "false")); }
            if (OmitHyperlinks.HasValue) { dictionary.Add(nameof(OmitHyperlinks), (OmitHyperlinks.Value ? "true" : "false")); }
            if (OmitDrillthroughs.HasValue) { dictionary.Add(nameof(OmitDrillthroughs), (OmitDrillthroughs.Value ? "true" : "false")); }

            return dictionary;
        }
    }
}
