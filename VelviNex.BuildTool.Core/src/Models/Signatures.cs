using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Holds the signatures of a package's contents and process, saved with the package.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class Signatures : BaseObject
    {
        /// <summary>
        /// Gets or sets the signature of the package contents.
        /// </summary>
        [DataMember(Order = 1)]
        public string Contents { get; set; }

        /// <summary>
        /// Gets or sets the signature of the package process.
        /// </summary>
        [DataMember(Order = 2)]
        public string Process { get; set; }
    }
}
