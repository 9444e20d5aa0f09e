/*
 * Data contract describing a named parameter with its ParameterType, prompt text and current
 * value, which is held as a string whatever the type.
 */
using System.Runtime.Serialization;

using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class Parameter {
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public ParameterType Type { get; set; }

    [DataMember]
    public string Prompt { get; set; }

    [DataMember]
    public string Value { get; set; }

    /// <summary>
    /// This stays false unless it is set or deserialized as true.
    /// </summary>
    [DataMember]
    public bool HasValues { get; set; } = false;
}
