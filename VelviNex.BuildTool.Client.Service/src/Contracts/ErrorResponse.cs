/*
 * Data contract carrying a single error message string for serialized responses.
 */
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    [DataContract]
    public class ErrorResponse
    {
        [DataMember]
        public string Error { get; set; }
    }
}
