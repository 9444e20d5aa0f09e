/*
 * Holds one runtime parameter as XML elements: variable name, prompt, numeric type code, extra
 * text, default value, description and order.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace VelviNex.BuildTool.Core.EventEngine
{
    public class RuntimeParameterSchema
    {
        [XmlElement("Variable_Name")]
        public string VariableName { get; set; }
        [XmlElement("Prompt")]
        public string Prompt { get; set; }
        [XmlElement("Data_Type")]
        public short DataType { get; set; }
        [XmlElement("Extra")]
        public string Extra { get; set; }
        [XmlElement("Default_Value")]
        public string DefaultValue { get; set; }
        [XmlElement("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Order is a byte, so it can only hold values from 0 to 255.
        /// </summary>
        [XmlElement("Param_Order")]
        public byte Order { get; set; }
    }
}
