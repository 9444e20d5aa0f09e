/*
 * Asynchronous queue contract for package installation requests. Producers call QueueAsync and
 * consumers await DequeueAsync for a request, each with an optional cancellation token.
 */
using Microsoft.AspNetCore.SignalR;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Models;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Services
{
    public interface IPackageInstallationQueue
    {
        Task QueueAsync(InstallPackageRequest request, CancellationToken cancellationToken = default);

        Task<InstallPackageRequest> DequeueAsync(CancellationToken cancellationToken = default);
    }
}
