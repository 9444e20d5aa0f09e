/*
 * Flags this RuleXmlSchema subtype as neither an event rule nor a rule set.
 */
namespace VelviNex.BuildTool.Core.EventEngine
{
    public class StandardRuleXmlSchema : RuleXmlSchema
    {
        public override bool IsEventRule => false;
        public override bool IsRuleSet => false;
    }
}
