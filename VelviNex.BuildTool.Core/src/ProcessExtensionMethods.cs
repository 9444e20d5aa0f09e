using System.Diagnostics;

namespace VelviNex.BuildTool.Core;

/// <summary>
/// Extension methods for <see cref="Process"/>.
/// </summary>
public static class ProcessExtensionMethods
{
    /// <summary>
    /// Asynchronously waits for a process to exit.
    /// </summary>
    /// <param name="process">The process.</param>
    /// <param name="cancellationToken">When cancelled, cancels the wait for the child process to exit.</param>
    /// <returns>A <see cref="Task"/> representing the wait for the process to exit.</returns>
    public static async Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
    {
        // Continuations run asynchronously, so the process's Exited thread does not run the
        // awaiting code inline.
        TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);

        try
        {
            process.EnableRaisingEvents = true;
            // The handler is attached before HasExited is checked, so an exit between the two
            // steps is still caught.
            process.Exited += Handler;
        
            if (process.HasExited)
                return;

            // Cancelling ends only the wait; the process keeps running.
            using (cancellationToken.Register(() => tcs.TrySetCanceled()))
                await tcs.Task.ConfigureAwait(false);
        }
        finally
        {
            // Removing the handler keeps the process from holding a reference to a completed wait.
            process.Exited -= Handler;
        }

        void Handler(object? sender, EventArgs e) => tcs.TrySetResult(null);
    }
}
