/*
 * Adds the parts of a named SignalR client registration: connection setup callbacks collected in
 * named options, and a singleton that turns them into a built hub connection passed to the
 * client's constructor.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

public static class SignalRClientBuilderExtensions
{
    public static ISignalRClientBuilder ConfigureSignalRClient(this ISignalRClientBuilder builder, Action<IHubConnectionBuilder> configureClient)
    {
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        if (configureClient == null)
        {
            throw new ArgumentNullException(nameof(configureClient));
        }

        // Each call appends another callback to this name's list, so several calls accumulate and
        // later run in call order.
        builder.Services.Configure<SignalRClientFactoryOptions>(builder.Name, o => o.ClientActions.Add(configureClient));
        return builder;
    }

    public static ISignalRClientBuilder AddTypedClient<TClient, TImplementation>(this ISignalRClientBuilder builder)
        where TClient : class
        where TImplementation : class, TClient
    {
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        builder.Services.AddSingleton<TClient>(services =>
        {
            var clientOptions = services.GetRequiredService<IOptionsMonitor<SignalRClientFactoryOptions>>().Get(builder.Name);
            // Automatic reconnect is set before the stored callbacks run, so each callback
            // receives a builder that already has it.
            IHubConnectionBuilder hubConnectionBuilder = new HubConnectionBuilder().WithAutomaticReconnect();

            foreach (var action in clientOptions.ClientActions)
            {
                action(hubConnectionBuilder);
            }

            var connection = hubConnectionBuilder.Build();
            // The connection is passed as an explicit constructor argument, and ActivatorUtilities
            // fills the remaining parameters, such as a logger, from the container.
            return (TImplementation)ActivatorUtilities.CreateInstance(services, typeof(TImplementation), connection);
        });

        return builder;
    }
}
