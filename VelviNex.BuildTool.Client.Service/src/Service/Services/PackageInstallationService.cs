/*
 * A background worker that takes install requests one at a time and finishes each before reading
 * the next. For each request it loads the stored package, converts the supplied parameters and
 * builds an execution plan. It then publishes the plan's tasks to the job, passes log lines and
 * task status changes to JobMonitor while the plan runs, and records the final status. Any failure
 * is logged, written to the job's log, and marks the job Error.
 */
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Models;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Runs each queued install request as a job.
/// </summary>
public class PackageInstallationService : BackgroundService
{
    private readonly IPackageInstallationQueue _queue;
    private readonly IPackageStore _packageStore;
    private readonly IJobMonitor _jobMonitor;
    private readonly ILogger<PackageInstallationService> _logger;

    public PackageInstallationService(IPackageInstallationQueue queue, IPackageStore packageStore, IJobMonitor jobMonitor, ILogger<PackageInstallationService> logger)
    {
        _queue = queue;
        _packageStore = packageStore;
        _jobMonitor = jobMonitor;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // When the host stops, DequeueAsync throws on the cancelled token, which ends the
            // loop.
            var request = await _queue.DequeueAsync(stoppingToken).ConfigureAwait(false);
            _logger.LogInformation("Installing {PackageName} as job {JobId}", request.PackageName, request.JobId);
            await InstallAsync(request, stoppingToken).ConfigureAwait(false);
        }
    }

    private async Task InstallAsync(InstallPackageRequest request, CancellationToken cancellationToken)
    {
        var jobId = request.JobId;
        try
        {
            // The job was queued as None; it becomes InProgress before the package is loaded.
            await _jobMonitor.UpdateStatusAsync(jobId, null, StatusResult.InProgress).ConfigureAwait(false);
            using var package = await _packageStore.GetAsync(request.PackageId, cancellationToken).ConfigureAwait(false);

            var parameterValues = new Dictionary<string, object>();
            // Only parameters the package declares are used. Request entries with other names are
            // ignored, and declared parameters the request leaves out are not added. Each supplied
            // value is converted to the parameter's declared Type.
            foreach (var parameter in package.Process.Parameters)
            {
                if (request.Parameters != null && request.Parameters.TryGetValue(parameter.Name, out var value))
                {
                    parameterValues[parameter.Name] = ParameterValue.ConvertStringToTypedValue(value, parameter.Type);
                }
            }

            var environment = new ServiceEnvironment(parameterValues, new DatabaseAccess(request.Credentials), request.Credentials, jobId, _jobMonitor);
            using var plan = await ExecutionPlan.BuildAsync(package, environment, cancellationToken: cancellationToken).ConfigureAwait(false);
            // Adds one job entry per plan task, keyed by the task definition's id, which later
            // status updates use to find the task.
            await _jobMonitor.UpdateTasksAsync(jobId, new JobCollection(plan.Tasks.Select(t => new Job
            {
                Id = t.Definition.Id,
                Name = t.Definition.Title,
                Status = t.Result.Status
            }))).ConfigureAwait(false);

            // The handler blocks on the async update, so each message is stored and broadcast
            // before logging returns. It is tagged with the task running at that moment.
            plan.Context.MessageLogged += (_, e) =>
                _jobMonitor.UpdateLogAsync(jobId, plan.Context.CurrentTask?.Definition.Id, e.Message).GetAwaiter().GetResult();
            var progress = new TaskStatusProgress(index =>
            {
                // Indexes outside the task list are ignored: with three tasks, a report of 3
                // changes nothing.
                if (index < plan.Tasks.Count)
                {
                    var task = plan.Tasks[index];
                    _jobMonitor.UpdateStatusAsync(jobId, task.Definition.Id, task.Result.Status).GetAwaiter().GetResult();
                }
            });

            var results = await plan.ExecuteAsync(progress, cancellationToken: cancellationToken).ConfigureAwait(false);
            await _jobMonitor.UpdateStatusAsync(jobId, null, results.Status).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Everything is caught, cancellation included, so a stopped or failed install still
            // ends with the exception text in the job log and status Error.
            _logger.LogError(ex, "Job {JobId} failed", jobId);
            await _jobMonitor.UpdateLogAsync(jobId, null, ex + Environment.NewLine).ConfigureAwait(false);
            await _jobMonitor.UpdateStatusAsync(jobId, null, StatusResult.Error).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Calls the callback directly on the reporting thread, unlike Progress&lt;T&gt;, which posts
    /// to a captured synchronization context.
    /// </summary>
    private sealed class TaskStatusProgress(Action<int> report) : IProgress<int>
    {
        public void Report(int value) => report(value);
    }
}
