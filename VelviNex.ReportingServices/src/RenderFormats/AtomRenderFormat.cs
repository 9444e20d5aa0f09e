using System.Collections.Generic;

namespace VelviNex.ReportingServices.RenderFormats
{
    /// <summary>
    /// Sets device options for the version of Atom defined in RFC 4287
    /// used by reports that use the data feed extension.
    /// </summary>
    public class AtomRenderFormat : IRenderFormat
    {
        /// <summary>
        /// Gets or sets the name of the data feed to be used in the Atom output.
        /// </summary>
        public string DataFeed { get; set; }

        /// <summary>
        /// Gets or sets the character encoding attribute
        /// in the output file specified in the encoding declaration
        /// of the output document.
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Gets extension name of the Atom rendering extension.
        /// </summary>
        string IRenderFormat.ExtensionName
        {
            // The server picks the renderer by this name.
            get { return "ATOM"; }
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        IDictionary<string, string> IRenderFormat.GetDeviceSettings()
        {
            // Only options that were set are sent. A null value is left out so the server default
            // applies, and an empty string is still sent.
            var dictionary = new Dictionary<string, string>();

            if (DataFeed != null) { dictionary.Add("DataFeed", DataFeed); }
            if (Encoding != null) { dictionary.Add("Encoding", Encoding); }

            return dictionary;
        }
    }
}
