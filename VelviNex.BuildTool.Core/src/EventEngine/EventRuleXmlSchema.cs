/*
 * Flags this RuleXmlSchema subtype as an event rule that is not a rule set.
 */
using System.Xml.Serialization;

namespace VelviNex.BuildTool.Core.EventEngine
{
    public class EventRuleXmlSchema : RuleXmlSchema
    {
        public override bool IsEventRule => true;
        public override bool IsRuleSet => false;
    }
}
