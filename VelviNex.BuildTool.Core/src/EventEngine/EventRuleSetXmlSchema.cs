/*
 * Flags this RuleXmlSchema subtype as both an event rule and a rule set.
 */
using VelviNex.BuildTool.Core.Serialization;
using System.Xml.Serialization;

namespace VelviNex.BuildTool.Core.EventEngine
{
    public class EventRuleSetXmlSchema : RuleXmlSchema
    {
        public override bool IsEventRule => true;
        public override bool IsRuleSet => true;
    }
}
