/*
 * Configures and runs the build tool service. It registers controllers, a SignalR hub for job
 * status, file-based package and job stores that share one retention period, the job monitor, the
 * install queue with its background worker, and housekeeping. Settings come from the Service
 * configuration section, and each one read here has a default.
 */
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Hubs;
using VelviNex.BuildTool.Client.Service.Services;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("Service");
// When RetentionDays is not set, both stores keep their files for 30 days.
var retention = TimeSpan.FromDays(settings.GetValue("RetentionDays", 30));

builder.Services.AddControllers();
builder.Services.AddSignalR();
builder.Services.AddSingleton<IPackageStore>(new PackageStore(settings["PackageFolder"] ?? "packages", retention));
builder.Services.AddSingleton<IJobStore>(new JobStore(settings["JobFolder"] ?? "jobs", retention));
builder.Services.AddSingleton<IJobMonitor, JobMonitor>();
builder.Services.AddSingleton<IPackageInstallationQueue, PackageInstallationQueue>();
builder.Services.AddSingleton<IAuthentication, DatabaseAuthentication>();
builder.Services.AddHostedService<PackageInstallationService>();
builder.Services.AddHostedService<HouseKeepingService>();

var app = builder.Build();

// A failed call answers 400 (404 for an unknown package or job) with its message in an ErrorResponse.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (Exception ex) when (!context.Response.HasStarted)
    {
        // Once the response has started, the when filter is false and the exception passes on
        // unchanged, because the status and body can no longer be set.
        context.Response.StatusCode = ex is KeyNotFoundException ? StatusCodes.Status404NotFound : StatusCodes.Status400BadRequest;
        await context.Response.WriteAsJsonAsync(new ErrorResponse { Error = ex.Message });
    }
});

app.MapControllers();
app.MapHub<PackageStatusHub>(settings["HubPath"] ?? "/packagestatus");
app.Run();

public partial class Program
{
}
