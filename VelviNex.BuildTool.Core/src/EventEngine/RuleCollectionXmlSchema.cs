using System.Xml.Serialization;

namespace VelviNex.BuildTool.Core.EventEngine
{
    /// <summary>
    /// Common base class for rule XML collection schema objects.
    /// </summary>
    /// <typeparam name="TRuleSchema"></typeparam>
    public abstract class RuleCollectionXmlSchema<TRuleSchema> where TRuleSchema : RuleXmlSchema
    {
        /// <summary>
        /// Gets or sets an array of <typeparamref name="TRuleSchema"/> instances.
        /// </summary>
        [XmlIgnore]
        public abstract TRuleSchema[] Rules { get; set; }

        /// <summary>
        /// Gets or sets the name of the directory containing all the serialized rule sets to execute in sequence.
        /// </summary>
        [XmlElement("Directory")]
        public string Directory { get; set; }
    }

    /// <summary>
    /// Represents an XML schema serializable class to group various event rule set objects.
    /// </summary>
    public class EventRuleSetCollectionXmlSchema : RuleCollectionXmlSchema<EventRuleSetXmlSchema>
    {
        /// <summary>
        /// Gets or sets an array of all the instances of the Rule and RuleSet schema objects.
        /// </summary>
        [XmlElement("Rule", typeof(EventRuleSetXmlSchema))]
        [XmlElement("RuleSet", typeof(EventRuleSetXmlSchema))]
        [XmlChoiceIdentifier("RuleSchemaChoices")]
        public override EventRuleSetXmlSchema[] Rules { get; set; }
        /// <summary>
        /// Gets or sets the list of options defining the explicit schema of each Rule (or RuleSet) instance.
        /// </summary>
        public RulesSchemaChoice[] RuleSchemaChoices { get; set; }
    }

    /// <summary>
    /// Represents an XML schema serializable class to group various event rule set objects.
    /// </summary>
    public class EventRuleCollectionXmlSchema : RuleCollectionXmlSchema<EventRuleXmlSchema>
    {
        /// <summary>
        /// Gets or sets an array of all the instances of the Rule and RuleSet schema objects.
        /// </summary>
        [XmlElement("Rule", typeof(EventRuleXmlSchema))]
        [XmlElement("RuleSet", typeof(EventRuleXmlSchema))]
        [XmlChoiceIdentifier("RuleSchemaChoices")]
        public override EventRuleXmlSchema[] Rules { get; set; }
        /// <summary>
        /// Gets or sets the list of options defining the explicit schema of each Rule (or RuleSet) instance.
        /// </summary>
        public RulesSchemaChoice[] RuleSchemaChoices { get; set; }
    }

    /// <summary>
    /// Represents an XML schema serializable class to group various event rule set objects.
    /// </summary>
    public class StandardRuleSetCollectionXmlSchema : RuleCollectionXmlSchema<StandardRuleSetXmlSchema>
    {
        /// <summary>
        /// Gets or sets an array of all the instances of the Rule and RuleSet schema objects.
        /// </summary>
        [XmlElement("Rule", typeof(StandardRuleSetXmlSchema))]
        [XmlElement("RuleSet", typeof(StandardRuleSetXmlSchema))]
        [XmlChoiceIdentifier("RuleSchemaChoices")]
        public override StandardRuleSetXmlSchema[] Rules { get; set; }
        /// <summary>
        /// Gets or sets the list of options defining the explicit schema of each Rule (or RuleSet) instance.
        /// </summary>
        public RulesSchemaChoice[] RuleSchemaChoices { get; set; }
    }

    /// <summary>
    /// Represents an XML schema serializable class to group various event rule set objects.
    /// </summary>
    public class StandardRuleCollectionXmlSchema : RuleCollectionXmlSchema<StandardRuleXmlSchema>
    {
        /// <summary>
        /// Gets or sets an array of all the instances of the Rule and RuleSet schema objects.
        /// </summary>
        [XmlElement("Rule", typeof(StandardRuleXmlSchema))]
        [XmlElement("RuleSet", typeof(StandardRuleXmlSchema))]
        [XmlChoiceIdentifier("RuleSchemaChoices")]
        public override StandardRuleXmlSchema[] Rules { get; set; }
        /// <summary>
        /// Gets or sets the list of options defining the explicit schema of each Rule (or RuleSet) instance.
        /// </summary>
        public RulesSchemaChoice[] RuleSchemaChoices { get; set; }
    }
}
