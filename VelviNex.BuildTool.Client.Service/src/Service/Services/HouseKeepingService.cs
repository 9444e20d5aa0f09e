/*
 * Runs one housekeeping pass over the package store and then the job store at startup. It repeats
 * after each one-day delay until the host stops it.
 */
namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Removes old packages and jobs when the service starts and once a day.
/// </summary>
public class HouseKeepingService : BackgroundService
{
    private readonly IPackageStore _packageStore;
    private readonly IJobStore _jobStore;
    private readonly ILogger<HouseKeepingService> _logger;

    public HouseKeepingService(IPackageStore packageStore, IJobStore jobStore, ILogger<HouseKeepingService> logger)
    {
        _packageStore = packageStore;
        _jobStore = jobStore;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _packageStore.HouseKeepAsync(stoppingToken).ConfigureAwait(false);
                await _jobStore.HouseKeepAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Failures are logged and the loop goes on. If the package pass throws, the job
                // pass is skipped for that round.
                _logger.LogError(ex, "Housekeeping failed");
            }

            // Cancelling stoppingToken makes the delay throw, which ends ExecuteAsync.
            await Task.Delay(TimeSpan.FromDays(1), stoppingToken).ConfigureAwait(false);
        }
    }
}
