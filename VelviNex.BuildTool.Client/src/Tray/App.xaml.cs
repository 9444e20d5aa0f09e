/*
 * Starts the tray client. It reads the service address and hub path from appsettings.json beside
 * the executable, builds the HTTP, SignalR, client and window services, and starts the package
 * status connection. Each JobMessagePromptEvent from PubSub is shown to the user, and the chosen
 * answer is sent back to the service. On exit it removes the subscription, stops the connection
 * and disposes the container, in that order.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PubSub;
using VelviNex.BuildTool.Client.Tray.Services;
using VelviNex.BuildTool.Client.Tray.Services.SignalR;
using VelviNex.UI;
using VelviNex.UI.Services;

namespace VelviNex.BuildTool.Client.Tray;

/// <summary>
/// The tray client's start: wires the services from the settings, answers the jobs' questions and
/// stops the status service on exit.
/// </summary>
public partial class App : Application {
    private ServiceProvider _services;
    private IPackageStatusService _packageStatusService;

    protected override async void OnStartup(StartupEventArgs e) {
        base.OnStartup(e);

        var settings = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .Build()
            .GetSection("Service");
        // BaseAddress must be set; if it is missing, the Uri constructor throws and startup fails.
        var baseAddress = new Uri(settings["BaseAddress"]);

        var services = new ServiceCollection();
        services.AddSingleton(new HttpClient { BaseAddress = baseAddress });
        services.AddSingleton<IClientService, ClientService>();
        // The hub path resolves against the base address. A leading slash replaces the base's
        // path, so a base ending in /api/ with /packagestatus gives /packagestatus at the host
        // root.
        services.AddSignalRClient<IPackageStatusService, PackageStatusService>(builder => builder.WithUrl(new Uri(baseAddress, settings["HubPath"])));
        services.AddSingleton<IWindowManager, DefaultWindowManager>();
        _services = services.BuildServiceProvider();

        // Subscribing before the status service starts means no prompt that arrives once the
        // connection is up is missed.
        Hub.Default.Subscribe<JobMessagePromptEvent>(this, OnJobMessagePromptAsync);
        _packageStatusService = _services.GetRequiredService<IPackageStatusService>();
        await _packageStatusService.StartAsync();
    }

    protected override async void OnExit(ExitEventArgs e) {
        Hub.Default.Unsubscribe(this);
        await _packageStatusService.StopAsync();
        await _services.DisposeAsync();
        base.OnExit(e);
    }

    private async Task OnJobMessagePromptAsync(JobMessagePromptEvent prompt) {
        var answer = _services.GetRequiredService<IWindowManager>()
            .ShowMessage(WindowOwner.None, prompt.Message.Title, prompt.Message.Content, prompt.Message.Options);
        await _services.GetRequiredService<IClientService>()
            .SendMessageResponseAsync(prompt.JobId, prompt.Message.Id, answer);
    }
}
