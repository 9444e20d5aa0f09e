/*
 * File formats an event rule import can read, each with a Description attribute giving its label.
 */
using System.ComponentModel;

namespace VelviNex.BuildTool.Core.Models.Steps
{
    public enum EventRuleImportType
    {
        [Description("Rule Maintenance XML")]
        RuleMaintenanceXml,
        [Description("Encrypted Text (.rul)")]
        EncryptedFile,
        [Description("Plain Text")]
        PlainTextFile
    }
}
