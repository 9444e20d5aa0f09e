/*
 * Build environment for the service that answers message prompts itself when the choice is clear,
 * or forwards them through a job monitor and waits for the chosen button.
 */
using VelviNex.BuildTool.Client.Service.Services;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Client.Service.Models;

public class ServiceEnvironment : BuildEnvironmentBase
{
    private readonly IJobMonitor? _jobMonitor;
    public Guid? JobId { get; }

    public ServiceEnvironment(IDictionary<string, object?> parameterValues, IDatabase database, 
        IFinancialsCredentials credentials, Guid? jobId = null, IJobMonitor? jobMonitor = null) : base(parameterValues, 
        database, credentials)
    {
        JobId = jobId;
        _jobMonitor = jobMonitor;
    }

    public override async Task<string?> ShowMessageAsync(string title, string message, params string[] buttons)
    {
        // With no buttons there is nothing to choose, so the answer is null.
        if (buttons == null || buttons.Length < 1)
            return null;
        
        if (buttons.Length == 1)
            return buttons[0];

        // Without both a job id and a monitor nobody can be asked, so the first button is taken as
        // the default.
        if (!JobId.HasValue || _jobMonitor == null || buttons.Length == 1)
            return buttons[0];

        return await _jobMonitor.SendMessageAndWaitAsync(JobId.Value, title, message, buttons)
            .ConfigureAwait(false);
    }
}
