using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

/// <summary>
/// A service that keeps a SignalR connection open between StartAsync and StopAsync.
/// </summary>
public interface ISignalRService
{
    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);
}
