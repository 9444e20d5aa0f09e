/*
 * Data contract for a job message: an Id, a title, body content and an array of option strings.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class JobMessage {
    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public string Title { get; set; }

    [DataMember]
    public string Content { get; set; }

    [DataMember]
    public string[] Options { get; set; }
}
