using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Serves as a base class for object model that supports JSON serialization/deserialization.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public abstract class BaseObject : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown XML members that were read, so they are written back on save.
        /// </summary>
        ExtensionDataObject IExtensibleDataObject.ExtensionData { get; set; }

        /// <summary>
        /// Keeps unknown JSON properties the same way through a load and save.
        /// </summary>
        [JsonExtensionData()]
        private IDictionary<string, JToken> JsonExtensionData { get; set; }
    }
}
