/*
 * Data contract pairing an option's stored value with its description.
 */
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class ParameterValueOption {
    [DataMember]
    public string Value { get; set; }

    [DataMember]
    public string Description { get; set; }
}
