/*
 * Mutable connection details for the financials system; XmlRulesSchema.LoadAsync saves rules into
 * the Database and CompanyCode set here.
 */
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Serialization;
using VelviNex.BuildTool.Core;

namespace VelviNex.BuildTool.Core.Execution
{
    public interface IFinancialsCredentials
    {
        string Server { get; set; }
        string Database { get; set; }
        string CompanyCode { get; set; }
        string UserId { get; set; }
        string Password { get; set; }
    }
}
