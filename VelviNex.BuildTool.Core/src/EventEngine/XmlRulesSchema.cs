using VelviNex.BuildTool.Core.Execution;
using System.Xml.Serialization;

namespace VelviNex.BuildTool.Core.EventEngine
{
    [XmlRoot("Rules")]
    public class XmlRulesSchema
    {
        [XmlElement("Format")]
        public string Format { get; set; }
        [XmlElement("EventRuleSets")]
        public EventRuleSetCollectionXmlSchema EventRuleSets { get; set; }
        [XmlElement("EventRules")]
        public EventRuleCollectionXmlSchema EventRules { get; set; }
        [XmlElement("StandardRuleSets")]
        public StandardRuleSetCollectionXmlSchema StandardRuleSets { get; set; }
        [XmlElement("StandardRules")]
        public StandardRuleCollectionXmlSchema StandardRules { get; set; }

        /// <summary>
        /// Yields rules lazily in a fixed order: event sets, event rules, standard sets, then
        /// standard rules. Absent sections are skipped, so an empty document yields nothing.
        /// </summary>
        public IEnumerable<RuleXmlSchema> GetRules()
        {
            if (EventRuleSets?.Rules != null)
            {
                foreach (var ruleSet in EventRuleSets.Rules)
                {
                    yield return ruleSet;
                }
            }

            if (EventRules?.Rules != null)
            {
                foreach (var rule in EventRules.Rules)
                {
                    yield return rule;
                }
            }

            if (StandardRuleSets?.Rules != null)
            {
                foreach (var ruleSet in StandardRuleSets.Rules)
                {
                    yield return ruleSet;
                }
            }

            if (StandardRules?.Rules != null)
            {
                foreach (var rule in StandardRules.Rules)
                {
                    yield return rule;
                }
            }
        }
        
        /// <summary>
        /// Loads rules one at a time in GetRules order, awaiting each before the next, so a failure
        /// stops the remaining loads; then validates them and saves them into the credentials'
        /// database and company.
        /// </summary>
        public async Task LoadAsync(BuildContext context, CancellationToken cancellationToken = default)
        {
            foreach (var rule in GetRules())
            {
                await rule.LoadAsync(context, cancellationToken).ConfigureAwait(false);
            }

            // Rule sets are saved after the rules, since they link to their rules by name.
            Validate();
            foreach (var rule in GetRules().OrderBy(r => r.IsRuleSet))
            {
                await rule.SaveAsync(context, context.Credentials.Database, context.Credentials.CompanyCode, false, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Validates in the same order as loading; the first rule that throws stops validation of
        /// the rest.
        /// </summary>
        public void Validate()
        {
            foreach (var rule in GetRules())
            {
                rule.Validate();
            }
        }
    }
}
