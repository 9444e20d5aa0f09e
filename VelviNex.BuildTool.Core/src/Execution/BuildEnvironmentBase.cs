/*
 * Holds the parameter values, database and credentials that a BuildContext reads, rejecting null
 * for each of them, and leaves ShowMessageAsync to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Core.Execution
{
    public abstract class BuildEnvironmentBase : IBuildEnvironment
    {
        public IDictionary<string, object> ParameterValues { get; }

        public IDatabase Database { get; }

        public IFinancialsCredentials Credentials { get; }

        protected BuildEnvironmentBase(IDictionary<string, object> parameterValues, IDatabase database, IFinancialsCredentials credentials)
        {
            // The dictionary is kept by reference, so values a context writes land in the caller's
            // dictionary.
            ParameterValues = parameterValues ?? throw new ArgumentNullException(nameof(parameterValues));
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        public abstract Task<string> ShowMessageAsync(string title, string message, params string[] buttons);
    }
}
