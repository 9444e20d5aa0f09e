using System;
using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets the device options for HTML 4.0, 3.2, or HTML 4.0 with MHTML.
    /// </summary>
    public class HtmlRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets the version of HTML to render (HTML4.0, HTML3.2, HTML5).
        /// </summary>
        public HtmlVersion HtmlVersion { get; set; } = HtmlVersion.Html5;

        /// <summary>
        /// Gets or sets whether tablix members are rendered with the annotations needed to generate
        /// accessible HTML. Supported for all versions.
        /// </summary>
        public bool? AccessibleTablix { get; set; }

        /// <summary>
        /// For ActionScript in SWF files. If not set, the default is used.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string ActionScript { get; set; }

        /// <summary>
        /// Gets or sets the bookmark at which to start rendering the output.
        /// </summary>
        public string BookmarkID { get; set; }

        /// <summary>
        /// Gets or sets whether to display a document map that shows the main headings in the report. Supported for HTML4.0.
        /// </summary>
        /// <remarks>
        /// The default is True, which means a document map is included.
        /// </remarks>
        public bool? DocMap { get; set; }

        /// <summary>
        /// Gets or sets whether to expand the entire report's content to the width of the browser window,
        /// which means that the ToggleImage control will display at the end of the report (HTML 3.2).
        /// </summary>
        public bool? ExpandContent { get; set; }

        /// <summary>
        /// Search the entire text of the report for the string specified.
        /// </summary>
        public string FindString { get; set; }

        /// <summary>
        /// For graphics. For example, '&getimage&' in <img src="&getimage&imageName" /> will be replaced with
        /// /Reserved.ReportViewerWebControl.axd?GetImage.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string GetImage { get; set; }

        /// <summary>
        /// Gets or sets whether an HTML fragment is created in place of a full HTML document.
        /// </summary>
        public bool? HtmlFragment { get; set; }

        /// <summary>
        /// Gets or sets whether to consolidate multiple graphics on a page into a single sprite that is rendered server-side.
        /// Supported for all versions. Applies only to the on-demand pagination mode. The default is True.
        /// </summary>
        public bool? ImageConsolidation { get; set; }

        /// <summary>
        /// Gets or sets whether JavaScript is to be included in the output stream or rendered document.
        /// Supported for all versions.
        /// </summary>
        public bool? JavaScript { get; set; }

        /// <summary>
        /// Gets or sets the link destination target for reports without a toolbar and in the export formats.
        /// </summary>
        public string LinkTarget { get; set; }

        /// <summary>
        /// When true, CSS style sheets are modified to include only the styles actually use in the device output.
        /// For example, if the class "body" is defined and used, it is defined once in the CSS style sheet. If the class
        /// is not used, it is not rendered in the output style sheet.
        /// Supported for all versions. The default is False.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public bool? OnlyVisibleStyles { get; set; }

        /// <summary>
        /// Gets or sets whether the output is compliant with Outlook 2007. Applicable when using MHTML format only.
        /// The document produced contains a single virtual carriage return for each HTML line break.
        /// </summary>
        public bool? OutlookCompat { get; set; }

        /// <summary>
        /// Gets or sets whether the initial page displayed after running a report on demand
        /// displays a Parameters Area where you can type in new or changed parameter values.
        /// Supported for all versions. The default is True.
        /// </summary>
        public bool? Parameters { get; set; }

        /// <summary>
        /// Gets or sets the prefix added to the identifiers of the rendered HTML elements.
        /// </summary>
        public string PrefixId { get; set; }

        /// <summary>
        /// Gets or sets how a rendering extension will process references to external resources,
        /// such as images accessed from a URL.
        /// The default behavior is to create a new path and then generate a URL reference to that path.
        /// If you want to replace the resource by using a new path, specify the root directory for the new path
        /// using this setting.
        /// The rendering extension creates the reference in the output using the new value as the replacement.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string ReplacementRoot { get; set; }

        /// <summary>
        /// For graphics in HTML Web archive format (mhtml) electronic mail stream output.
        /// If not set, the default is used. The default is cid.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string ResourceStreamRoot { get; set; }

        /// <summary>
        /// Gets or sets which page of the output to display first, such as the first page of the body of a report instead of
        /// the default, which is the first page of the report.
        /// Supported for all versions. The default is 0, which displays the report from the beginning.
        /// </summary>
        public int? Section { get; set; }

        /// <summary>
        /// Gets or sets how a rendering extension will process references to external resources,
        /// such as images accessed from a URL.
        /// The default behavior is to create a new path and then generate a URL reference to that path.
        /// If you want to replace the resource by using a new path, specify the root directory for the new path
        /// using this setting.
        /// The rendering extension creates the reference in the output using the new value as the replacement.
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string StreamRoot { get; set; }

        /// <summary>
        /// Gets or sets whether the extension uses an inline style attribute or a separate
        /// HTML element to render cascading style sheet (CSS) styles.
        /// </summary>
        /// <remarks>
        /// By default, the extension uses an inline style attribute, which means its generated HTML text can
        /// be more readily copied to other media and applications.
        /// The style attribute increases the rendering time and the size of the rendered HTML.
        /// If you specify True, style properties are rendered into separate HTML style blocks,
        /// which can reduce rendering time and file size.
        /// </remarks>
        public bool? StyleStream { get; set; }

        /// <summary>
        /// Gets or sets whether to display a toolbar at the top of the report.
        /// The toolbar includes a parameters area, page navigation controls, and additional controls for refreshing the report,
        /// including the export options. Supported for all versions. The default is True.
        /// </summary>
        public bool? Toolbar { get; set; }

        /// <summary>
        /// Gets or sets the user agent for certain renderings that are modified for different browsers
        /// (for example, the default MHTML rendering).
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Gets or sets a zoom specification for the width of the report based on an integer percentage or the
        /// following string value:
        /// -
        /// ExpandContent should be set to True in the request to enable zooming (for HTML 3.2).
        /// </summary>
        [Obsolete("This device setting has been deprecated and should not be used in new applications.")]
        public string Zoom { get; set; }

        /// <summary>
        /// Gets or sets how data visualizations (charts, gauges and maps) are fitted when inside a tablix.
        /// </summary>
        public DataVisualizationFitBehavior? DataVisualizationFitSizing { get; set; }

        /// <summary>
        /// Gets name of the specific version of HTML rendering format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            get
            {
                // The name sent to the server depends on HtmlVersion, which defaults to Html5.
                switch (HtmlVersion)
                {
                    case HtmlVersion.Html5:
                        return "HTML5";
                    case HtmlVersion.Html40:
                        return "HTML4.0";
                    case HtmlVersion.Html32:
                        return "HTML3.2";
                    default:
                        // A value cast into HtmlVersion that is none of the three members fails
                        // here instead of sending an unknown name.
                        throw new System.ComponentModel.InvalidEnumArgumentException(nameof(HtmlVersion), (int)HtmlVersion, typeof(HtmlVersion));
                }
            }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only options that were set are added, so the server default applies to everything
            // else.
            var dictionary = new Dictionary<string, string>();

            // Most keys come from nameof, so renaming one of these properties changes the option
            // name sent to the server.
            if (AccessibleTablix.HasValue) { dictionary.Add(nameof(AccessibleTablix), (AccessibleTablix.Value ? "true" : "false")); }
            if (ActionScript != null) { dictionary.Add(nameof(ActionScript), ActionScript); }
            if (BookmarkID != null) { dictionary.Add(nameof(BookmarkID), BookmarkID); }
            if (DocMap.HasValue) { dictionary.Add(nameof(DocMap), (DocMap.Value ? "true" : "false")); }
            if (ExpandContent.HasValue) { dictionary.Add(nameof(ExpandContent), (ExpandContent.Value ? "true" : "false")); }
            if (FindString != null) { dictionary.Add(nameof(FindString), FindString); }
            // This key is a literal, not nameof, so it does not follow renames of the property.
            if (GetImage != null) { dictionary.Add("GetImage ", GetImage); }
            // The server option is spelled "HTMLFragment", which differs from the property name,
            // so nameof cannot be used here.
            if (HtmlFragment.HasValue) { dictionary.Add("HTMLFragment", (HtmlFragment.Value ? "true" : "false")); }
            if (ImageConsolidation.HasValue) { dictionary.Add(nameof(ImageConsolidation), (ImageConsolidation.Value ? "true" : "false")); }
            if (JavaScript.HasValue) { dictionary.Add(nameof(JavaScript), (JavaScript.Value ? "true" : "false")); }
            if (LinkTarget != null) { dictionary.Add(nameof(LinkTarget), LinkTarget); }
            if (OnlyVisibleStyles.HasValue) { dictionary.Add(nameof(OnlyVisibleStyles), (OnlyVisibleStyles.Value ? "true" : "false")); }
            if (OutlookCompat.HasValue) { dictionary.Add(nameof(OutlookCompat), (OutlookCompat.Value ? "true" : "false")); }
            if (Parameters.HasValue) { dictionary.Add(nameof(Parameters), (Parameters.Value ? "true" : "false")); }
            if (PrefixId != null) { dictionary.Add(nameof(PrefixId), PrefixId); }
            if (ReplacementRoot != null) { dictionary.Add(nameof(ReplacementRoot), ReplacementRoot); }
            if (ResourceStreamRoot != null) { dictionary.Add(nameof(ResourceStreamRoot), ResourceStreamRoot); }
            // The number is formatted with ToString, which uses the current culture. For example,
            // 2 becomes "2".
            if (Section.HasValue) { dictionary.Add(nameof(Section), Section.Value.ToString()); }
            // This key is a literal, not nameof, so it does not follow renames of the property.
            if (StreamRoot != null) { dictionary.Add("StreamRoot ", StreamRoot); }
            if (StyleStream.HasValue) { dictionary.Add(nameof(StyleStream), (StyleStream.Value ? "true" : "false")); }
            if (Toolbar.HasValue) { dictionary.Add(nameof(Toolbar), (Toolbar.Value ? "true" : "false")); }
            if (UserAgent != null) { dictionary.Add(nameof(UserAgent), UserAgent); }
            // This key is a literal, not nameof, so it does not follow renames of the property.
            if (Zoom != null) { dictionary.Add("Zoom ", Zoom); }
            // The enum is sent by its member name, so renaming a member changes the value sent.
            if (DataVisualizationFitSizing.HasValue) { dictionary.Add(nameof(DataVisualizationFitSizing), DataVisualizationFitSizing.Value.ToString()); }

            return dictionary;
        }
    }
}
