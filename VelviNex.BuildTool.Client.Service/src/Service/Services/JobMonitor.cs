/*
 * Keeps the jobs created during this service run in memory, writes each change through IJobStore
 * and broadcasts it to every hub client. Callers create a job with CreateAsync and then change its
 * tasks, status, log or pending question by id. Every change except a log line is saved by writing
 * the whole job. SendMessageAndWaitAsync and OnMessageResponseAsync work as a pair: the first puts
 * a question on the job and waits, the second completes it. When the store's housekeeping deletes
 * a job, the job is dropped from memory and clients are told.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Hubs;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Holds the jobs of this service run, stores every change and sends it to the hub's clients.
/// </summary>
public class JobMonitor : IJobMonitor
{
    /// <summary>
    /// Holds only jobs made by CreateAsync in this run; jobs read from disk are never added here.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Job> _jobs = new();
    private readonly IJobStore _jobStore;
    private readonly IHubContext<PackageStatusHub, IPackageStatusClient> _hubContext;

    public JobMonitor(IJobStore jobStore, IHubContext<PackageStatusHub, IPackageStatusClient> hubContext)
    {
        _jobStore = jobStore;
        _hubContext = hubContext;
        // Only the concrete JobStore raises deletion events, so with any other IJobStore a removed
        // job stays in this dictionary.
        if (jobStore is JobStore store)
        {
            store.JobDeleted += OnJobDeletedAsync;
        }
    }

    public Job Get(Guid jobId) => _jobs.TryGetValue(jobId, out var job) ? job : null;

    /// <summary>
    /// Ordered oldest first by Date and copied to a list, so the caller gets a snapshot.
    /// </summary>
    public IReadOnlyCollection<Job> GetAll() => _jobs.Values.OrderBy(j => j.Date).ToList();

    public async Task<Guid> CreateAsync(string jobName, StatusResult status = StatusResult.InProgress)
    {
        var job = await _jobStore.AddAsync(jobName, status).ConfigureAwait(false);
        _jobs[job.Id] = job;
        await _hubContext.Clients.All.OnJobCreatedAsync(job).ConfigureAwait(false);
        return job.Id;
    }

    public Task UpdateTasksAsync(Guid jobId, JobCollection updatedTasks)
    {
        var job = GetLive(jobId);
        job.Tasks = updatedTasks;
        return OnJobUpdatedAsync(job);
    }

    public Task UpdateStatusAsync(Guid jobId, Guid? taskId, StatusResult updatedStatus)
    {
        var job = GetLive(jobId);
        // With a task id, the status goes to that task in the job's task collection; without one,
        // it goes to the job itself.
        if (taskId.HasValue)
        {
            job.Tasks[taskId.Value].Status = updatedStatus;
        }
        else
        {
            job.Status = updatedStatus;
        }

        return OnJobUpdatedAsync(job);
    }

    public async Task UpdateLogAsync(Guid jobId, Guid? taskId, string logMessage)
    {
        // GetLive is not called here, so a job from an earlier run still takes log lines.
        await _jobStore.AppendToJobLogAsync(jobId, logMessage).ConfigureAwait(false);
        await _hubContext.Clients.All.OnJobLogMessageAsync(jobId, taskId, logMessage).ConfigureAwait(false);
    }

    public async Task<string> SendMessageAndWaitAsync(Guid jobId, string title, string message, string[] options)
    {
        var job = GetLive(jobId);
        var jobMessage = new JobMessage { Id = Guid.NewGuid(), Title = title, Content = message, Options = options };
        job.Message = jobMessage;
        await OnJobUpdatedAsync(job).ConfigureAwait(false);
        await _hubContext.Clients.All.OnJobMessageRequestAsync(jobId, jobMessage).ConfigureAwait(false);

        // Waits with no timeout until OnMessageResponseAsync completes the source with the chosen
        // answer.
        var response = await jobMessage.TaskCompletionSource.Task.ConfigureAwait(false);
        job.Message = null;
        await OnJobUpdatedAsync(job).ConfigureAwait(false);
        return response;
    }

    public Task OnMessageResponseAsync(Guid jobId, Guid messageId, string response)
    {
        var message = GetLive(jobId).Message;
        // Fails when no question is pending, when the id names a different question, or when the
        // source is already completed, for example by a second answer that arrives before Message
        // is cleared.
        if (message?.Id != messageId || !message.TaskCompletionSource.TrySetResult(response))
        {
            throw new InvalidOperationException($"The job '{jobId}' is not waiting for an answer to message '{messageId}'.");
        }

        return Task.CompletedTask;
    }

    private Job GetLive(Guid jobId) =>
        Get(jobId) ?? throw new KeyNotFoundException($"The job '{jobId}' does not exist.");

    private async Task OnJobUpdatedAsync(Job job)
    {
        await _jobStore.UpdateAsync(job).ConfigureAwait(false);
        await _hubContext.Clients.All.OnJobUpdatedAsync(job).ConfigureAwait(false);
    }

    private Task OnJobDeletedAsync(Guid jobId)
    {
        _jobs.TryRemove(jobId, out _);
        return _hubContext.Clients.All.OnJobDeletedAsync(jobId);
    }
}
