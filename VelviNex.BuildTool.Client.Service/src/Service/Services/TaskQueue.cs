/*
 * Runs queued async delegates one at a time. Under a lock, each call chains its delegate onto the
 * last queued task and stores the result as the new tail.
 */
namespace VelviNex.BuildTool.Client.Service.Services;

public class TaskQueue
{
    public async Task AddAsync(Func<Task> task)
    {
        Task serviceTask;

        lock (_syncObject)
        {
            // If the tail has finished, the delegate starts at once, inside the lock, and runs up
            // to its first await.
            if (_currentTask.IsCompleted)
            {
                serviceTask = task();
            }
            else
            {
#pragma warning disable CS4014
                // Unwrap yields a task that completes when the delegate's own task does. The
                // continuation runs whether the prior task succeeded, faulted or was cancelled.
                serviceTask = _currentTask.ContinueWith(async _ => await task().ConfigureAwait(false), TaskContinuationOptions.DenyChildAttach).Unwrap();
#pragma warning restore CS4014
            }

            _currentTask = serviceTask;
        }

        // A delegate's exception reaches only its own caller; later queued delegates still run.
        await serviceTask.ConfigureAwait(false);
    }

    public async Task<TResult> AddAsync<TResult>(Func<Task<TResult>> task)
    {
        Task<TResult> serviceTask;

        lock (_syncObject)
        {
            if (_currentTask.IsCompleted)
            {
                serviceTask = task();
            }
            else
            {
#pragma warning disable CS4014
                serviceTask = _currentTask.ContinueWith(async _ => await task().ConfigureAwait(false), TaskContinuationOptions.DenyChildAttach).Unwrap();
#pragma warning restore CS4014
            }

            _currentTask = serviceTask;
        }

        return await serviceTask.ConfigureAwait(false);
    }

    private readonly object _syncObject = new();
    /// <summary>
    /// Starts completed, so the first call runs at once.
    /// </summary>
    private Task _currentTask = Task.CompletedTask;
}
