using System.Data;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a user prompt for information.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class Parameter : BaseObject
    {
        /// <summary>
        /// The name of the parameter.
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// The prompt to display when requesting the information from the client.
        /// </summary>
        [DataMember(Order = 2)]
        public ExpressionValue<string> Prompt { get; set; }

        /// <summary>
        /// Indicates the type of parameter.
        /// </summary>
        [DataMember(Order = 3)]
        public ParameterType Type { get; set; }

        /// <summary>
        /// The default expression to use.
        /// </summary>
        [DataMember(Order = 4)]
        public ExpressionValue<string> Default { get; set; }

        /// <summary>
        /// An expression referencing another parameter that
        /// contains the possible values for a matching parameter.
        /// </summary>
        [DataMember(Order = 5)]
        public ExpressionValue<DataTable> Values { get; set; }
    }
}
