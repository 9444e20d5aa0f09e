/*
 * Two-way choice between a single rule schema and a rule set schema.
 */
namespace VelviNex.BuildTool.Core.EventEngine
{
    public enum RulesSchemaChoice
    {
        Rule,
        RuleSet
    }
}
