/*
 * Bridges server pushes from a SignalR hub connection to the in-process PubSub hub. Each
 * job-related hub method is mapped to a handler that wraps its arguments in an event object and
 * publishes it asynchronously. Connection state changes are published as connected and
 * connection-lost events. All of these go through the base class's main-thread wrappers rather
 * than straight from the SignalR callback.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Tray.Services.SignalR;
using PubSub;

namespace VelviNex.BuildTool.Client.Tray.Services;

public class PackageStatusService : SignalRService, IPackageStatusService
{
    // constructor
    public PackageStatusService(HubConnection connection, ILogger<PackageStatusService> logger)
        : base(connection, logger)
    { }

    // protected methods
    protected override void RegisterSignalRHandlers()
    {
        // jobs
        Connection.On<Job>("OnJobCreatedAsync", InvokeAsyncOnMainThread<Job>(OnJobCreatedAsync));
        Connection.On<Job>("OnJobUpdatedAsync", InvokeAsyncOnMainThread<Job>(OnJobUpdatedAsync));
        // The string names must match the method names the server invokes, and the generic type
        // arguments must match the server's argument order, here job id, optional task id, then
        // the log text.
        Connection.On<System.Guid, System.Guid?, string>("OnJobLogMessageAsync", InvokeAsyncOnMainThread<System.Guid, System.Guid?, string>(OnJobLogMessageAsync));
        Connection.On<System.Guid, JobMessage>("OnJobMessageRequestAsync", InvokeAsyncOnMainThread<System.Guid, JobMessage>(OnJobMessageRequestAsync));
        Connection.On<System.Guid>("OnJobDeletedAsync", InvokeAsyncOnMainThread<System.Guid>(OnJobDeletedAsync));
    }

    protected override void OnConnected()
    {
        // InvokeOnMainThread only returns a wrapper around the lambda; without the trailing
        // Invoke() nothing would be published.
        InvokeOnMainThread(() =>
        {
            Hub.Default.Publish<ConnectedEvent>();
        }).Invoke();
    }

    protected override void OnDisconnected()
    {
        InvokeOnMainThread(() =>
        {
            Hub.Default.Publish<ConnectionLostEvent>();
        }).Invoke();
    }

    // private methods
    private Task OnJobCreatedAsync(Job job)
    {
        return Hub.Default.PublishAsync(new JobCreatedEvent(job));
    }

    private Task OnJobUpdatedAsync(Job job)
    {
        return Hub.Default.PublishAsync(new JobUpdatedEvent(job));
    }

    private Task OnJobLogMessageAsync(System.Guid jobId, System.Guid? taskId, string logMessage)
    {
        return Hub.Default.PublishAsync(new JobLogMessageEvent(jobId, taskId, logMessage));
    }

    private Task OnJobDeletedAsync(System.Guid jobId)
    {
        return Hub.Default.PublishAsync(new JobDeletedEvent(jobId));
    }

    private Task OnJobMessageRequestAsync(System.Guid jobId, JobMessage message)
    {
        return Hub.Default.PublishAsync(new JobMessagePromptEvent(jobId, message));
    }
}
