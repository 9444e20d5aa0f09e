using VelviNex.BuildTool.Client.Tray.Services.SignalR;

namespace VelviNex.BuildTool.Client.Tray.Services;

/// <summary>
/// Turns the service hub's job events into PubSub events while it runs.
/// </summary>
public interface IPackageStatusService : ISignalRService
{
}
