/*
 * Holds the service collection and client name that the builder extensions use together as the key
 * for the named options registration.
 */
using Microsoft.Extensions.DependencyInjection;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

public class DefaultSignalRClientBuilder : ISignalRClientBuilder
{
    // public properties
    public string Name { get; }

    public IServiceCollection Services { get; }

    // constructor
    public DefaultSignalRClientBuilder(IServiceCollection services, string name)
    {
        Services = services;
        Name = name;
    }
}
