/*
 * Saves each job as a JSON file and its log as a text file in one folder, created when the store
 * is constructed. Adds, updates, appends, reads and the deletions done by housekeeping are handed
 * to one TaskQueue as delegates, and callers await the task it returns. HouseKeepAsync removes
 * finished jobs older than the retention period and raises JobDeleted for each one, so JobMonitor
 * can forget them.
 */
using System.Text.Json;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core.Models;
using File = System.IO.File;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Keeps each job as {JobId}.json and its log as {JobId}.log in the job folder.
/// </summary>
public class JobStore : IJobStore
{
    private readonly string _folderPath;
    private readonly TimeSpan _retention;
    private readonly TaskQueue _queue = new();

    /// <summary>
    /// Occurs when housekeeping removes a job.
    /// </summary>
    public event Func<Guid, Task> JobDeleted;

    public JobStore(string folderPath, TimeSpan retention)
    {
        // A relative path resolves against the current directory; FullName keeps the absolute path
        // for later calls.
        _folderPath = Directory.CreateDirectory(folderPath).FullName;
        _retention = retention;
    }

    public async Task<Job> AddAsync(string jobName, StatusResult status, CancellationToken cancellationToken = default)
    {
        var job = new Job { Id = Guid.NewGuid(), Name = jobName, Date = DateTimeOffset.Now, Status = status, Tasks = new JobCollection() };
        await UpdateAsync(job, cancellationToken).ConfigureAwait(false);
        return job;
    }

    public Task UpdateAsync(Job job, CancellationToken cancellationToken = default)
    {
        // The job is serialized before it is queued, so the file gets the job as it was at this
        // call even if the job changes before the write runs.
        var json = JsonSerializer.Serialize(job);
        return _queue.AddAsync(() => File.WriteAllTextAsync(GetPath(job.Id, ".json"), json, cancellationToken));
    }

    public Task AppendToJobLogAsync(Guid jobId, string logMessage, CancellationToken cancellationToken = default)
    {
        return _queue.AddAsync(() => File.AppendAllTextAsync(GetPath(jobId, ".log"), logMessage, cancellationToken));
    }

    public Task<Job> GetAsync(Guid jobId, bool includeLog = false, CancellationToken cancellationToken = default)
    {
        return _queue.AddAsync(async () =>
        {
            var path = GetPath(jobId, ".json");
            if (!File.Exists(path))
            {
                // The service's error handler answers this exception with a 404.
                throw new KeyNotFoundException($"The job '{jobId}' does not exist.");
            }

            var job = JsonSerializer.Deserialize<Job>(await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false));
            if (includeLog)
            {
                var logPath = GetPath(jobId, ".log");
                // A job that has no log file yet gets an empty log instead of an error.
                job.Log = File.Exists(logPath) ? await File.ReadAllTextAsync(logPath, cancellationToken).ConfigureAwait(false) : string.Empty;
            }

            return job;
        });
    }

    public async Task HouseKeepAsync(CancellationToken cancellationToken = default)
    {
        foreach (var path in Directory.GetFiles(_folderPath, "*.json"))
        {
            // A .json file whose name is not a GUID makes Guid.Parse throw, which ends this pass.
            var job = await GetAsync(Guid.Parse(Path.GetFileNameWithoutExtension(path)), false, cancellationToken).ConfigureAwait(false);
            // Only finished jobs are removed. With a 30-day retention, an Error job dated 31 days
            // ago is deleted, while a job still InProgress or None stays however old it is.
            if (job.Status is StatusResult.Success or StatusResult.Error or StatusResult.Skipped && job.Date < DateTimeOffset.Now - _retention)
            {
                await _queue.AddAsync(() =>
                {
                    File.Delete(path);
                    File.Delete(GetPath(job.Id, ".log"));
                    return Task.CompletedTask;
                }).ConfigureAwait(false);
                await (JobDeleted?.Invoke(job.Id) ?? Task.CompletedTask).ConfigureAwait(false);
            }
        }
    }

    private string GetPath(Guid jobId, string extension) => Path.Combine(_folderPath, jobId + extension);
}
