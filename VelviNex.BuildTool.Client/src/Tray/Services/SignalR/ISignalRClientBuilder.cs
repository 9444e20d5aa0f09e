using Microsoft.Extensions.DependencyInjection;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

/// <summary>
/// Configures one named SignalR client in a service collection.
/// </summary>
public interface ISignalRClientBuilder
{
    string Name { get; }

    IServiceCollection Services { get; }
}
