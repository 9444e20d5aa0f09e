using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// The results of one run of a process: its status and the result of each step that ran.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class StepResults : BaseObject
    {
        [DataMember(Order = 1)]
        public Guid ProcessId { get; set; }

        [DataMember(Order = 2)]
        public StatusResult Status { get; set; }

        [DataMember(Order = 3)]
        public DateTimeOffset StartTime { get; set; }

        [DataMember(Order = 4)]
        public DateTimeOffset? FinishTime { get; set; }

        [DataMember(Order = 5)]
        public Collection<StepResult> Steps { get; private set; } = new Collection<StepResult>();
    }
}
