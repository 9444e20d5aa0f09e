/*
 * Data contract for a job with its timestamp, status and any message. Tasks is itself a
 * JobCollection, so a job's tasks nest as further jobs, each keyed by its own Id.
 */
using System;
using System.Runtime.Serialization;

using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class Job {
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
}
