/*
 * Keeps a SignalR hub connection open in the background for derived services and reconnects it
 * when it drops. StartAsync has the subclass register its hub handlers and then starts one loop
 * that connects, waits for a close, and retries with growing delays until StopAsync cancels the
 * shared stopping token. The Closed event handler and the loop share a linked cancellation source,
 * which the handler cancels to wake the loop. The static helpers wrap hub handlers so that they
 * run on the synchronization context that was current when they were wrapped.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR
{
    public abstract class SignalRService : ISignalRService
    {
        /// <summary>
        /// Indexed by the number of consecutive failed attempts and capped at the last entry: after
        /// a drop the first retry is immediate, then 2 s, 10 s, and 30 s for every later one.
        /// </summary>
        private static readonly TimeSpan[] RetryDelays = new[] {
            TimeSpan.Zero,
            TimeSpan.FromSeconds(2), 
            TimeSpan.FromSeconds(10), 
            TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Cancelled only by StopAsync; the loop and all its linked sources follow it.
        /// </summary>
        private readonly CancellationTokenSource _stoppingCts = new CancellationTokenSource();
        /// <summary>
        /// Null until StartAsync runs; StopAsync uses this to tell whether the service was ever
        /// started.
        /// </summary>
        private Task _executingTask;
        private readonly ILogger _logger;

        protected SignalRService(HubConnection connection, ILogger logger)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        }

        protected HubConnection Connection { get; }
        protected abstract void RegisterSignalRHandlers();
        protected virtual void OnConnected() { }
        protected virtual void OnDisconnected() { }

        public Task StartAsync(CancellationToken cancellationToken = default)
        {
            // Handlers are registered before the loop starts, so they are in place before the
            // first connection can deliver messages.
            RegisterSignalRHandlers();
            _executingTask = MaintainConnectionAsync(_stoppingCts.Token);

            // If the loop has already finished, for example by throwing before its first await,
            // the caller gets that task and sees its outcome; otherwise the loop keeps running in
            // the background.
            if (_executingTask.IsCompleted)
                return _executingTask;

            return Task.CompletedTask;
        }

        private async Task MaintainConnectionAsync(CancellationToken cancellationToken)
        {
            var connectionCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            Task HandleConnectionLostAsync(Exception reason)
            {
                // A close caused by stopping is ignored, so OnDisconnected and the error log only
                // fire for unexpected drops.
                if (cancellationToken.IsCancellationRequested)
                    return Task.CompletedTask;

                OnDisconnected();
                _logger.LogError(reason, "Connection to SignalR service lost.");
                // Cancelling the linked source ends the loop's infinite wait, so it goes on to
                // reconnect.
                connectionCts.Cancel();
                return Task.CompletedTask;
            }

            try
            {
                Connection.Closed += HandleConnectionLostAsync;

                var connectionAttempts = 0;
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await Connection.StartAsync(cancellationToken).ConfigureAwait(false);
                        // A successful connect resets the count, so the retry after a later drop
                        // starts again at the zero delay.
                        connectionAttempts = 0;
                        OnConnected();

                        // Waits until the connection drops or the service stops, since the source is
                        // linked to the stopping token; the delay does not end on its own.
                        await Task.WhenAny(Task.Delay(Timeout.Infinite, connectionCts.Token)).ConfigureAwait(false);

                        // The previous source is already cancelled. Without a fresh one, the next
                        // wait would return at once; disposing it ends its link to the stopping token.
                        var previousCts = connectionCts;
                        connectionCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                        previousCts.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Failed connects, including ones cancelled by stopping, are logged and
                        // handled by the delay below.
                        _logger.LogError(ex, "Failed to connect to SignalR service.");
                    }

                    // Example: a drop with 0 attempts waits RetryDelays[0], so zero; if that
                    // reconnect fails, attempts is 1 and the next wait is 2 s. Once stopping is
                    // requested this delay throws, which ends the loop and leaves its task
                    // cancelled.
                    await Task.Delay(RetryDelays[Math.Min(connectionAttempts, RetryDelays.Length - 1)], cancellationToken)
                        .ConfigureAwait(false);

                    connectionAttempts++;
                }
            }
            finally
            {
                // Unsubscribing here keeps a later close from cancelling a source that is no
                // longer used.
                Connection.Closed -= HandleConnectionLostAsync;
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken = default)
        {
            if (_executingTask == null)
            {
                return;
            }

            try
            {
                // Signal cancellation to the executing method
                _stoppingCts.Cancel();
            }
            finally
            {

                // Wait until the task completes or the stop token triggers
                await Task.WhenAny(_executingTask, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false);
            }

            // By now the stopping token is cancelled, so the Closed event raised by this stop is
            // ignored by the loop's handler.
            await Connection.StopAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The context is captured when the wrapper is made, during RegisterSignalRHandlers, not
        /// when the handler fires. With none, the action is returned unwrapped and runs on the
        /// hub's thread.
        /// </summary>
        protected static Action InvokeOnMainThread(Action action)
        {
            var synchronizationContext = SynchronizationContext.Current;
            if (synchronizationContext == null)
            {
                return action;
            }

            return () =>
            {
                // Post does not wait, so the wrapper returns before the action has run.
                synchronizationContext.Post(_ =>action(), null);
            };
        }

        /// <summary>
        /// The returned task completes at once, so the hub does not wait for the handler, and
        /// errors from the action do not reach that task.
        /// </summary>
        protected static Func<T, Task> InvokeAsyncOnMainThread<T>(Func<T, Task> action)
        {
            var synchronizationContext = SynchronizationContext.Current;
            if (synchronizationContext == null)
            {
                return action;
            }

            return param =>
            {
                synchronizationContext.Post(async _ => await action(param).ConfigureAwait(false), null);
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Same as the one-argument form, for handlers with two arguments.
        /// </summary>
        protected static Func<T1, T2, Task> InvokeAsyncOnMainThread<T1, T2>(Func<T1, T2, Task> action)
        {
            var synchronizationContext = SynchronizationContext.Current;
            if (synchronizationContext == null)
            {
                return action;
            }

            return (p1, p2) =>
            {
                synchronizationContext.Post(async _ => await action(p1, p2).ConfigureAwait(false), null);
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Same as the one-argument form, for handlers with three arguments.
        /// </summary>
        protected static Func<T1, T2, T3, Task> InvokeAsyncOnMainThread<T1, T2, T3>(Func<T1, T2, T3, Task> action)
        {
            var synchronizationContext = SynchronizationContext.Current;
            if (synchronizationContext == null)
            {
                return action;
            }

            return (p1, p2, p3) =>
            {
                synchronizationContext.Post(async _ => await action(p1, p2, p3).ConfigureAwait(false), null);
                return Task.CompletedTask;
            };
        }
    }
}
