/*
 * Holds the stored outcome of one build step: its id and title, status, start and finish times,
 * and log text. Through BaseObject, unknown XML or JSON members are kept through a load and save.
 */
using System;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// DataContractSerializer reads elements in Order sequence, so renumbering breaks reading
    /// stored XML.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class StepResult : BaseObject
    {
        [DataMember(Order = 1)]
        public Guid StepId { get; set; }

        [DataMember(Order = 2)]
        public string StepTitle { get; set; }

        [DataMember(Order = 3)]
        public StatusResult Status { get; set; }

        /// <summary>
        /// Both times are nullable, so a result can be stored without a start or finish time.
        /// </summary>
        [DataMember(Order = 4)]
        public DateTimeOffset? StartTime { get; set; }

        [DataMember(Order = 5)]
        public DateTimeOffset? FinishTime { get; set; }

        [DataMember(Order = 6)]
        public string Log { get; set; }
    }
}
