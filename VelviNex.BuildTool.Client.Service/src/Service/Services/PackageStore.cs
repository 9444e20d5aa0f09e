/*
 * Stores uploaded build packages as files named by their process id in one folder and loads them
 * back by that id. It deletes files whose last write is older than the retention period.
 */
using VelviNex.BuildTool.Core;

namespace VelviNex.BuildTool.Client.Service.Services;

/// <summary>
/// Keeps each uploaded package as {ProcessId}.abp in the package folder.
/// </summary>
public class PackageStore : IPackageStore
{
    private readonly string _folderPath;
    private readonly TimeSpan _retention;

    public PackageStore(string folderPath, TimeSpan retention)
    {
        _folderPath = Directory.CreateDirectory(folderPath).FullName;
        _retention = retention;
    }

    public async Task<Guid> AddAsync(BuildPackage package, CancellationToken cancellationToken = default)
    {
        await package.SaveAsync(GetPath(package.Process.Id), cancellationToken).ConfigureAwait(false);
        return package.Process.Id;
    }

    public Task<BuildPackage> GetAsync(Guid packageId, CancellationToken cancellationToken = default)
    {
        var path = GetPath(packageId);
        // The existence check throws synchronously, before any task is returned; the service's
        // error handler answers with a 404.
        if (!File.Exists(path))
        {
            throw new KeyNotFoundException($"The package '{packageId}' does not exist.");
        }

        return BuildPackage.LoadAsync(path, _ => false, cancellationToken);
    }

    public Task HouseKeepAsync(CancellationToken cancellationToken = default)
    {
        foreach (var path in Directory.GetFiles(_folderPath, "*.abp"))
        {
            // Age is taken from the last write time. With 30 days, a file last written 31 days ago
            // is deleted, whether or not a job still refers to it.
            if (File.GetLastWriteTimeUtc(path) < DateTime.UtcNow - _retention)
            {
                File.Delete(path);
            }
        }

        return Task.CompletedTask;
    }

    private string GetPath(Guid packageId) => Path.Combine(_folderPath, packageId + ".abp");
}
