/*
 * Lists what a build step can reach: parameter values by name, the database, the financials
 * credentials and a message prompt.
 */
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;

namespace VelviNex.BuildTool.Core.Execution
{
    public interface IBuildEnvironment
    {
        IDictionary<string, object> ParameterValues { get; }
        IDatabase Database { get; }
        IFinancialsCredentials Credentials { get; }
        /// <summary>
        /// Buttons is a params array, so callers may pass any number of button labels.
        /// </summary>
        Task<string> ShowMessageAsync(string title, string message, params string[] buttons);
    }
}
