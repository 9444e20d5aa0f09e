using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a build process.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class Process : BaseObject
    {
        /// <summary>
        /// Gets a unique ID for this process.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        [DataMember(Order = 2)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version of the process.
        /// </summary>
        [DataMember(Order = 3)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the date/time when the process was most recently saved.
        /// </summary>
        [DataMember(Order = 4)]
        public DateTimeOffset? ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets a reference to an author.
        /// </summary>
        [DataMember(Order = 5)]
        public UserEnvironment Author { get; set; }

        /// <summary>
        /// A collection of possible parameters that may be prompted-for at runtime.
        /// </summary>
        [DataMember(Order = 6)]
        public Collection<Parameter> Parameters { get; private set; } = new Collection<Parameter>();

        /// <summary>
        /// A collection of executable steps that should be processed during execution.
        /// </summary>
        [DataMember(Order = 7)]
        public Collection<Step> Steps { get; private set; } = new Collection<Step>();
    }
}
