/*
 * Flags this RuleXmlSchema subtype as a rule set that is not an event rule.
 */
namespace VelviNex.BuildTool.Core.EventEngine
{
    public class StandardRuleSetXmlSchema : RuleXmlSchema
    {
        public override bool IsEventRule => false;
        public override bool IsRuleSet => true;
    }
}
