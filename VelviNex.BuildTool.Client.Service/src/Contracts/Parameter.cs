/*
 * Serializable data contracts describe a parameter (name, type, prompt, current value and a flag)
 * and a value option that pairs a value with its description.
 */
using VelviNex.BuildTool.Core.Models;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    /// <summary>
    /// DataContractSerializer only carries members marked DataMember, so a new property must carry
    /// the attribute too.
    /// </summary>
    [DataContract]
    public class Parameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ParameterType Type { get; set; }

        [DataMember]
        public string Prompt { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool HasValues { get; set; }
    }

    [DataContract]
    public class ParameterValueOption
    {
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
