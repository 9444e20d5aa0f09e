using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets the device options for PDF.
    /// </summary>
    public class PdfRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets whether to generate an accessible (Adobe Acrobat Tagged) format of the output.
        /// The default value is False.
        /// </summary>
        public bool? AccessiblePdf { get; set; }

        /// <summary>
        /// Gets or sets the layout column count.
        /// </summary>
        /// <remarks>
        /// Fractional column counts are accepted but are rounded at run time. If a page doesn't have enough space to display the number of specified columns,
        /// the first column is aligned to the left margin and the subsequent columns overflow to the left onto the ruler.
        /// </remarks>
        public int? Columns { get; set; }

        /// <summary>
        /// Gets or sets the spacing between columns.
        /// </summary>
        public int? ColumnSpacing { get; set; }

        /// <summary>
        /// Gets or sets the pixels per inch setting for the output image. The default value is 96.
        /// </summary>
        public int? DpiX { get; set; }

        /// <summary>
        /// Gets or sets the pixels per inch setting for the output image. The default value is 96.
        /// </summary>
        public int? DpiY { get; set; }

        /// <summary>
        /// Gets or sets whether fonts should be embedded into the rendered PDF document. The default value is True.
        /// </summary>
        public bool? EmbedFonts { get; set; }

        /// <summary>
        /// Gets or sets the last page which to render.
        /// </summary>
        public int? EndPage { get; set; }

        /// <summary>
        /// Gets or sets whether the generated PDF is human readable. The default value is False.
        /// </summary>
        public bool? HumanReadablePdf { get; set; }

        /// <summary>
        /// Gets or sets the bottom margin setting for a page. Specified inches.
        /// </summary>
        public int? MarginBottom { get; set; }

        /// <summary>
        /// Gets or sets the left margin setting for a page. Specified in inches.
        /// </summary>
        public int? MarginLeft { get; set; }

        /// <summary>
        /// Gets or sets the right margin setting for a page. Specified in inches.
        /// </summary>
        public int? MarginRight { get; set; }

        /// <summary>
        /// Gets or sets the top margin setting for a page. Specified in inches.
        /// </summary>
        public int? MarginTop { get; set; }

        /// <summary>
        /// Gets or sets the page height.
        /// Specified in inches.
        /// </summary>
        public int? PageHeight { get; set; }

        /// <summary>
        /// Gets or sets the page width.
        /// Specified in inches.
        /// </summary>
        public int? PageWidth { get; set; }

        /// <summary>
        /// Gets or sets the first page to render.
        /// </summary>
        public int? StartPage { get; set; }

        /// <summary>
        /// Gets the name of the PDF render format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "PDF"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only values that were set are sent, so the server defaults apply to the rest.
            var dictionary = new Dictionary<string, string>();

            // The server option is spelled "AccessiblePDF", not the property name.
            if (AccessiblePdf.HasValue) { dictionary.Add("AccessiblePDF", (AccessiblePdf.Value ? "true" : "false")); }
            if (Columns.HasValue) { dictionary.Add("Columns", Columns.Value.ToString()); }
            if (ColumnSpacing.HasValue) { dictionary.Add("ColumnSpacing", ColumnSpacing.Value.ToString()); }
            if (DpiX.HasValue) { dictionary.Add("DpiX", DpiX.Value.ToString()); }
            if (DpiY.HasValue) { dictionary.Add("DpiY", DpiY.Value.ToString()); }
            // Unlike the other flags, this one is sent as "True" or "None" rather than "true" or
            // "false".
            if (EmbedFonts.HasValue) { dictionary.Add("EmbedFonts", (EmbedFonts.Value ? "True" : "None")); }
            if (EndPage.HasValue) { dictionary.Add("EndPage", EndPage.Value.ToString()); }
            // The server option is spelled "HumanReadablePDF", not the property name.
            if (HumanReadablePdf.HasValue) { dictionary.Add("HumanReadablePDF", (HumanReadablePdf.Value ? "true" : "false")); }
            // Sizes are whole inches with an "in" suffix added. For example, 2 becomes "2in".
            if (MarginBottom.HasValue) { dictionary.Add("MarginBottom", MarginBottom.Value.ToString() + "in"); }
            if (MarginLeft.HasValue) { dictionary.Add("MarginLeft", MarginLeft.Value.ToString() + "in"); }
            if (MarginRight.HasValue) { dictionary.Add("MarginRight", MarginRight.Value.ToString() + "in"); }
            if (MarginTop.HasValue) { dictionary.Add("MarginTop", MarginTop.Value.ToString() + "in"); }
            if (PageHeight.HasValue) { dictionary.Add("PageHeight", PageHeight.Value.ToString() + "in"); }
            if (PageWidth.HasValue) { dictionary.Add("PageWidth", PageWidth.Value.ToString() + "in"); }
            if (StartPage.HasValue) { dictionary.Add("StartPage", StartPage.Value.ToString()); }

            return dictionary;
        }
    }
}
