/*
 * Turns each install request into a job that clients see with status None. It then passes the
 * request to PackageInstallationService through an unbounded channel.
 */
using System.Threading.Channels;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Queues install requests as jobs for the installation worker.
/// </summary>
public class PackageInstallationQueue : IPackageInstallationQueue
{
    private readonly Channel<InstallPackageRequest> _channel = Channel.CreateUnbounded<InstallPackageRequest>();
    private readonly IJobMonitor _jobMonitor;

    public PackageInstallationQueue(IJobMonitor jobMonitor)
    {
        _jobMonitor = jobMonitor;
    }

    public async Task QueueAsync(InstallPackageRequest request, CancellationToken cancellationToken = default)
    {
        // The job id is set on the request before queuing, so the worker reports against the job
        // that clients already see.
        request.JobId = await _jobMonitor.CreateAsync(request.PackageName, StatusResult.None).ConfigureAwait(false);
        await _channel.Writer.WriteAsync(request, cancellationToken).ConfigureAwait(false);
    }

    public Task<InstallPackageRequest> DequeueAsync(CancellationToken cancellationToken = default)
    {
        // Waits until a request is available or the token is cancelled.
        return _channel.Reader.ReadAsync(cancellationToken).AsTask();
    }
}
