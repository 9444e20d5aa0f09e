/*
 * Data contract that carries a single error string in a response.
 */
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class ErrorResponse {
    [DataMember]
    public string Error { get; set; }
}
