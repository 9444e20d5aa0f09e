/*
 * Serves the service's jobs over HTTP. Reads prefer the live jobs in IJobMonitor and fall back to
 * IJobStore on disk, so jobs from earlier service runs can still be read. Answers to a job's
 * question go to the monitor.
 */
using Microsoft.AspNetCore.Mvc;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Services;

namespace VelviNex.BuildTool.Client.Service.Controllers;

[ApiController]
[Route("[controller]")]
public class JobsController : ControllerBase
{
    private readonly IJobMonitor _jobMonitor;
    private readonly IJobStore _jobStore;

    public JobsController(IJobMonitor jobMonitor, IJobStore jobStore)
    {
        _jobMonitor = jobMonitor;
        _jobStore = jobStore;
    }

    [HttpGet]
    public IReadOnlyCollection<Job> GetJobs() => _jobMonitor.GetAll();

    /// <summary>
    /// If the id is neither live nor stored, the store throws KeyNotFoundException, which the error
    /// handler turns into a 404.
    /// </summary>
    [HttpGet("{jobId}")]
    public async Task<Job> GetJob(Guid jobId, CancellationToken cancellationToken = default) =>
        _jobMonitor.Get(jobId) ?? await _jobStore.GetAsync(jobId, false, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Always read from the store with includeLog true, because only JobStore.GetAsync fills Log.
    /// </summary>
    [HttpGet("{jobId}/log")]
    public async Task<string> GetJobLog(Guid jobId, CancellationToken cancellationToken = default) =>
        (await _jobStore.GetAsync(jobId, true, cancellationToken).ConfigureAwait(false)).Log;

    [HttpPost("{jobId}/message_response/{messageId}")]
    public Task SendMessageResponse(Guid jobId, Guid messageId, [FromBody] string response) =>
        _jobMonitor.OnMessageResponseAsync(jobId, messageId, response);
}
