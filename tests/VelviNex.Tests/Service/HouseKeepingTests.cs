/*
 * Checks that housekeeping on a package store and a job store, both placed in a fresh temporary
 * folder and built with a zero TimeSpan, removes the stored package and the finished job but keeps
 * the job that is still running. The monitor is given the shared service's hub context so that it
 * can create the two jobs.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using VelviNex.BuildTool.Client.Service.Hubs;
using VelviNex.BuildTool.Client.Service.Services;
using VelviNex.BuildTool.Core.Models;
using Xunit;

namespace VelviNex.Tests.Service;

[Collection("sql")]
public class HouseKeepingTests
{
    private readonly ServiceFixture _service;

    public HouseKeepingTests(ServiceFixture service)
    {
        _service = service;
    }

    [Fact]
    public async Task HouseKeepingRemovesOldPackagesAndFinishedJobsOnly()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The test relies on the zero TimeSpan making the package and the finished job eligible
        // for removal as soon as housekeeping runs.
        var jobStore = new JobStore(Path.Combine(folder, "jobs"), TimeSpan.Zero);
        var monitor = new JobMonitor(jobStore, _service.Services.GetRequiredService<IHubContext<PackageStatusHub, IPackageStatusClient>>());
        var packageStore = new PackageStore(Path.Combine(folder, "packages"), TimeSpan.Zero);
        using var package = await Packages.CreateAsync(new Process());
        var packageId = await packageStore.AddAsync(package);
        var finished = await monitor.CreateAsync("finished", StatusResult.Success);
        var running = await monitor.CreateAsync("running");

        await packageStore.HouseKeepAsync();
        await jobStore.HouseKeepAsync();

        await Assert.ThrowsAsync<KeyNotFoundException>(() => packageStore.GetAsync(packageId));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => jobStore.GetAsync(finished));
        // Besides the store, the monitor must no longer return the finished job. The running job
        // must still load by its id with its name intact.
        Assert.Null(monitor.Get(finished));
        Assert.Equal("running", (await jobStore.GetAsync(running)).Name);
    }
}
