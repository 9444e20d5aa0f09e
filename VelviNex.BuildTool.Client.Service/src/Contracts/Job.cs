/*
 * Data contract for a job with its status, nested child jobs and an optional message. Log carries
 * both the System.Text.Json and the Newtonsoft ignore attribute, so neither JSON serializer
 * includes it.
 */
using VelviNex.BuildTool.Core.Models;
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    [DataContract]
    public class Job
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTimeOffset? Date { get; set; }

        [DataMember]
        public StatusResult Status { get; set; }

        [DataMember]
        public JobCollection Tasks { get; set; }

        [DataMember]
        public JobMessage Message { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Log { get; set; }
    }
}
