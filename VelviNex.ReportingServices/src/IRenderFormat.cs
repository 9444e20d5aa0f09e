using System.Collections.Generic;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Provides the device settings to render a <see cref="Report"/>.
    /// </summary>
    public interface IRenderFormat
    {
        /// <summary>
        /// Gets the format of the report when rendering.
        /// </summary>
        string ExtensionName { get; }

        /// <summary>
        /// Gets a dictionary of device settings.
        /// </summary>
        IDictionary<string, string> GetDeviceSettings();
    }
}
