using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets the device options for delimited text.
    /// </summary>
    public class CsvRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets the encoding of the extracted data values.
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// When set to FALSE, records are delimited using line feeds only. When TRUE,
        /// records are delimited using line feed and carriage return characters.
        /// </summary>
        public bool? ExcelMode { get; set; }

        /// <summary>
        /// Gets or sets the delimiter to use to separate fields (data cells).
        /// </summary>
        public string FieldDelimiter { get; set; }

        /// <summary>
        /// Gets or sets as the file extension in the output file.
        /// If unspecified, the file extension is .txt. If specified, must be three characters.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// If TRUE, no column header is output. If false, column header is output.
        /// The column header uses the text specified for the Label property.
        /// </summary>
        public bool? NoHeader { get; set; }

        /// <summary>
        /// Gets or sets the character used to surround all field values.
        /// If set to empty string (""), no qualification is applied.
        /// </summary>
        public string Qualifier { get; set; }

        /// <summary>
        /// Gets or sets the delimiter to use to separate records (data rows).
        /// </summary>
        public string RecordDelimiter { get; set; }

        /// <summary>
        /// Gets or sets whether a line break is substituted with another character if there are data rows longer than one line.
        /// </summary>
        public bool? SuppressLineBreaks { get; set; }

        /// <summary>
        /// Gets or sets whether the rendering extension will use formatted (rendered) values or unformatted
        /// (raw) numbers and dates in the output document.
        /// </summary>
        public bool? UseFormattedValues { get; set; }

        /// <summary>
        /// Gets name of the CSV format.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            get { return "CSV"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            var dictionary = new Dictionary<string, string>();

            // Keys come from nameof, so renaming one of these properties changes the option name
            // sent to the server.
            if (Encoding != null) { dictionary.Add(nameof(Encoding), Encoding); }
            // Nullable flags are sent only when set, as lower-case "true" or "false". Leaving one
            // null keeps the server default rather than forcing false.
            if (ExcelMode.HasValue) { dictionary.Add(nameof(ExcelMode), (ExcelMode.Value ? "true" : "false")); }
            if (FieldDelimiter != null) { dictionary.Add(nameof(FieldDelimiter), FieldDelimiter); }
            if (FileExtension != null) { dictionary.Add(nameof(FileExtension), FileExtension); }
            if (NoHeader.HasValue) { dictionary.Add(nameof(NoHeader), (NoHeader.Value ? "true" : "false")); }
            // An empty Qualifier is sent as given, which differs from leaving it null and using
            // the server default.
            if (Qualifier != null) { dictionary.Add(nameof(Qualifier), Qualifier); }
            if (RecordDelimiter != null) { dictionary.Add(nameof(RecordDelimiter), RecordDelimiter); }
            if (SuppressLineBreaks.HasValue) { dictionary.Add(nameof(SuppressLineBreaks), (SuppressLineBreaks.Value ? "true" : "false")); }
            if (UseFormattedValues.HasValue) { dictionary.Add(nameof(UseFormattedValues), (UseFormattedValues.Value ? "true" : "false")); }

            return dictionary;
        }
    }
}
