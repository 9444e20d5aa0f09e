using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets the device options for XML.
    /// </summary>
    public class XmlRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets the path of an XSLT transformation that is to be applied to the rendered output.
        /// </summary>
        public string Xslt { get; set; }

        /// <summary>
        /// Gets or sets the MIME type specified in the header of the request and in the output of the report.
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Gets or sets whether the rendering extension to use formatted (rendered) values or unformatted (raw) numbers
        /// and dates in the output document.
        /// </summary>
        public bool? UseFormattedValues { get; set; }

        /// <summary>
        /// Gets or sets whether the rendered output is indented.
        /// </summary>
        public bool? Indented { get; set; }

        /// <summary>
        /// Gets or sets whether to suppress the namespace in the XML schema: https://schemas.microsoft.com/sqlserver/reporting/2006/01/reportdefinition.xsd.
        /// </summary>
        public bool? OmitNamespace { get; set; }

        /// <summary>
        /// Gets or sets whether to suppress the initial Microsoft Visual Studio® XML Schema Definition (XSD) schema
        /// in the XML schema: https://schemas.microsoft.com/sqlserver/reporting/2006/01/reportdefinition.xsd.
        /// </summary>
        public bool? OmitSchema { get; set; }

        /// <summary>
        /// Specifies the character set encoding that should be used in the rendered output document, such as utf-8.
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Gets or sets the file extension in the output file. The default value is xml.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Gets or sets whether the XSD schema is rendered instead of the actual XML data.
        /// </summary>
        public bool? Schema { get; set; }

        /// <summary>
        /// Gets the name of the XML render format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "XML"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only values that were set are sent, so the server defaults apply to the rest.
            var dictionary = new Dictionary<string, string>();

            // The server keys "XSLT" and "MIMEType" differ in case from the property names.
            if (Xslt != null) { dictionary.Add("XSLT", Xslt); }
            if (MimeType != null) { dictionary.Add("MIMEType", MimeType); }
            if (UseFormattedValues.HasValue) { dictionary.Add("UseFormattedValues", (UseFormattedValues.Value ? "true" : "false")); }
            if (Indented.HasValue) { dictionary.Add("Indented", (Indented.Value ? "true" : "false")); }
            if (OmitNamespace.HasValue) { dictionary.Add("OmitNamespace", (OmitNamespace.Value ? "true" : "false")); }
            if (OmitSchema.HasValue) { dictionary.Add("OmitSchema", (OmitSchema.Value ? "true" : "false")); }
            if (Encoding != null) { dictionary.Add("Encoding", Encoding); }
            if (FileExtension != null) { dictionary.Add("FileExtension", FileExtension); }
            if (Schema.HasValue) { dictionary.Add("Schema", (Schema.Value ? "true" : "false")); }

            return dictionary;
        }
    }
}
