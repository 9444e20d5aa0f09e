/*
 * Reads report definitions from a directory, a list of files or a zip archive into an in-memory
 * Folder tree rooted at TargetPath, then creates that tree on a report server. Each load path ends
 * in the private generic LoadAsync, which gets one delegate for an item's relative path and one
 * for its bytes. The ImportFiles, ImportDirectory and ImportArchive methods load first and then
 * call ImportAsync. ImportAsync can delete the target first, wraps the tree in folders for its
 * ancestors, and creates items in priority order. Overall progress runs 0–33 while loading, 34–66
 * while cleaning and 67–100 while importing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.ReportingServices.Models;

namespace VelviNex.ReportingServices
{
    public class Importer
    {
        /// <summary>
        /// Extensions stripped from item names by GetItemName, compared case-insensitively, so
        /// "Sales.RDL" becomes "Sales" while "logo.png" keeps its extension.
        /// </summary>
        private static readonly string[] RemovableExtensions = new string[] { ".rdl", ".rds", ".rsd" };

        /// <summary>
        /// targetPath defaults to the server root; when cleanTarget is true, ImportAsync first
        /// deletes the loaded structure from the server before creating items.
        /// </summary>
        public Importer(IReportServer connection, string targetPath = "/", bool cleanTarget = true)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            TargetPath = targetPath ?? throw new ArgumentNullException(nameof(targetPath));
            CleanTarget = cleanTarget;
        }

        public IReportServer Connection { get; }
        public string TargetPath { get; }
        public bool CleanTarget { get; }

        /// <summary>
        /// Items are read one at a time in the collection's order. Paths for which
        /// FileSystem.CreateReportItem returns null are only reported as skipped and are never
        /// read. An empty collection skips the loop, so the division below never sees a zero count.
        /// </summary>
        private async Task<Folder> LoadAsync<T>(string sourceType, ICollection<T> sourceItems, IProgress<ProgressEvent> progress, CancellationToken cancellationToken, Func<T, string> getItemPath, Func<T, CancellationToken, Task<byte[]>> getItemData)
        {
            var structure = new Folder();
            structure.SetPath(TargetPath);

            var processed = 0;
            progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 0, Message = $"Reading {sourceType}." });
            foreach (var sourceItem in sourceItems)
            {
                // The counter is incremented before integer division, so the last item gives
                // exactly 100; e.g. item 3 of 8 gives 300/8 = 37, and overall 37*33/100 = 12.
                var percentage = ++processed * 100 / sourceItems.Count;

                var itemPath = getItemPath(sourceItem);
                // The relative directory decides the folder the item lands in; "Sales/Q1.rdl"
                // gives "Sales", and a top-level "Q1.rdl" gives an empty string.
                var itemDirectory = Path.GetDirectoryName(itemPath);

                var item = FileSystem.CreateReportItem(itemPath);
                if (item == null)
                {
                    progress?.Report(new ProgressEvent { CurrentProgress = percentage, OverallProgress = percentage * 33 / 100, Message = itemPath + " (Skipped)" });
                }
                else
                {
                    item.Name = GetItemName(itemPath);
                    // The definition is only read for recognised items, so skipped sources cost no
                    // I/O.
                    item.Definition = await getItemData(sourceItem, cancellationToken).ConfigureAwait(false);

                    if (item is Report report)
                    {
                        // Embedded data sources that rely on stored credentials are switched to
                        // prompt for credentials, so the imported report does not keep using
                        // stored ones.
                        foreach (var reference in report.DataSourceReferences.Where(dsr => dsr.IsEmbeddedDataSource && dsr.EmbeddedDataSource.UseStoredCredentials))
                        {
                            reference.EmbeddedDataSource.PromptForCredentials = true;
                        }
                    }

                    // Each item is placed in the folder under the structure that matches its
                    // relative directory.
                    structure.GetFolder(itemDirectory, true).AddItem(item);

                    progress?.Report(new ProgressEvent { CurrentProgress = percentage, OverallProgress = percentage * 33 / 100, Message = itemPath });
                }
            }

            // The final count is taken from the built tree, not from the input, so skipped entries
            // are not included in it.
            var count = structure.AllItems.Count();
            progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 33, Message = $"Loaded {sourceType}, {count} item(s)." });
            return structure;
        }

        public async Task<Folder> LoadFilesAsync(string directoryPath, ICollection<string> filePaths, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }
            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }

            // The relative path is the file path with the directoryPath prefix and any leading
            // separators removed; "C:\src" and "C:\src\Sales\Q1.rdl" give "Sales\Q1.rdl". Each
            // file path must start with directoryPath, or the name comes out wrong or Substring
            // throws.
            return await LoadAsync("directory", filePaths, progress, cancellationToken,
                fp => fp.Substring(directoryPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                async (fp, ct) =>
                {
                    var fileInfo = new FileInfo(fp);
                    if (!fileInfo.Exists)
                    {
                        throw new FileNotFoundException("The source file does not exist.", fp);
                    }

                    // The buffer is sized from the file length taken before opening, and the read
                    // count is compared against it. A file that changes size in between throws
                    // instead of being uploaded from a partly filled buffer.
                    var buffer = new byte[fileInfo.Length];
                    using (var stream = fileInfo.OpenRead())
                    {
                        var read = await stream.ReadAllBytesAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false);
                        if (read != buffer.Length)
                        {
                            throw new InvalidOperationException($"File stream did not read the correct number of bytes ({buffer.Length} != {read})");
                        }
                    }
                    return buffer;
                })
                .ConfigureAwait(false);
        }

        public Task<Folder> LoadDirectoryAsync(string directoryPath, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            // A recursive "*.*" search returns every file under the directory as a full path
            // beginning with directoryPath, which is the prefix LoadFilesAsync strips.
            return LoadFilesAsync(directoryPath, Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories), progress, cancellationToken);
        }

        public async Task<Folder> LoadArchiveAsync(string filePath, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                return await LoadArchiveAsync(archive, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Folder> LoadArchiveAsync(Stream stream, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // leaveOpen is true, so the caller's stream is still open afterwards and stays the
            // caller's to dispose.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                return await LoadArchiveAsync(archive, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Folder> LoadArchiveAsync(ZipArchive archive, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            // Zip directory entries have an empty Name, so only file entries are kept. ToList
            // gives LoadAsync a collection with a Count for the percentages.
            var entries = archive.Entries.Where(e => e.Name?.Length > 0).ToList();

            return await LoadAsync("archive", entries, progress, cancellationToken,
                e => e.FullName,
                async (e, ct) =>
                {
                    // Length is the entry's uncompressed size, so the buffer holds the whole
                    // extracted entry; a short read throws.
                    var buffer = new byte[e.Length];
                    using (var stream = e.Open())
                    {
                        var read = await stream.ReadAllBytesAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false);
                        if (read != buffer.Length)
                        {
                            throw new InvalidOperationException($"Archive entry did not read the correct number of bytes ({buffer.Length} != {read})");
                        }
                    }
                    return buffer;
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the item name based on the source path and type.
        /// </summary>
        /// <param name="sourcePath">The item source path (file or archive entry) from which the name will be derived.</param>
        /// <returns>The name for the new item.</returns>
        private static string GetItemName(string sourcePath)
        {
            // "Reports/Sales.rdl" gives "Sales", while "Images/logo.png" gives "logo.png".
            if (RemovableExtensions.Contains(Path.GetExtension(sourcePath), StringComparer.OrdinalIgnoreCase))
            {
                return Path.GetFileNameWithoutExtension(sourcePath);
            }
            return Path.GetFileName(sourcePath);
        }

        public async Task ImportFilesAsync(string directoryPath, ICollection<string> filePaths, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }
            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }

            var structure = await LoadFilesAsync(directoryPath, filePaths, progress, cancellationToken).ConfigureAwait(false);

            await ImportAsync(structure, progress, cancellationToken).ConfigureAwait(false);
        }

        public async Task ImportDirectoryAsync(string directoryPath, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            var structure = await LoadDirectoryAsync(directoryPath, progress, cancellationToken).ConfigureAwait(false);

            await ImportAsync(structure, progress, cancellationToken).ConfigureAwait(false);
        }

        public async Task ImportArchiveAsync(string filePath, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            var structure = await LoadArchiveAsync(filePath, progress, cancellationToken).ConfigureAwait(false);

            await ImportAsync(structure, progress, cancellationToken).ConfigureAwait(false);
        }

        public async Task ImportArchiveAsync(Stream stream, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var structure = await LoadArchiveAsync(stream, progress, cancellationToken).ConfigureAwait(false);

            await ImportAsync(structure, progress, cancellationToken).ConfigureAwait(false);
        }

        public async Task ImportAsync(Folder structure, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
        {
            // A failed delete is only reported as a warning and the import goes on. Cancellation
            // is checked after cleaning, not during it.
            if (CleanTarget)
            {
                progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 34, Message = $"Cleaning target path." });
                try
                {
                    await Connection.DeleteReportItemAsync(structure).ConfigureAwait(false);
                    progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 66, Message = "Target path cleaned." });
                }
                catch (Exception ex)
                {
                    progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 66, Message = ex.Message, IsWarning = true });
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            // Create parent folder structure before processing sub-directories.
            if (structure.ParentPath?.TrimStart('/', '\\')?.Length > 0)
            {
                // Each pass wraps the current root in a new Folder at the root's parent path. The
                // loop stops once a parent path is empty or only slashes, so the topmost created
                // folder sits directly under the server root.
                var parent = structure;
                do
                {
                    var folder = new Folder();
                    folder.SetPath(parent.ParentPath);
                    folder.AddItem(parent);
                    parent = folder;
                }
                while (parent.ParentPath?.TrimStart('/', '\\')?.Length > 0);
                structure = parent;
            }

            // The count is taken after the parent folders are wrapped around the structure, so
            // they are counted among the items imported.
            var count = structure.AllItems.Count();
            var processed = 0;
            var warnings = 0;
            progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 67, Message = "Importing definitions." });
            // OrderBy is stable, so items with equal priority keep the order AllItems yields,
            // while folders go before data sources, datasets and reports.
            var items = structure.AllItems.OrderBy(GetImportPriority);
            foreach (var item in items)
            {
                // The server calls take no cancellation token; cancellation is checked only after
                // each item has been created.
                var warningList = await Connection.CreateReportItemAsync(item, true).ConfigureAwait(false);
                warnings += warningList.Count;

                // count includes every item being iterated, so it is never zero inside the loop;
                // e.g. item 2 of 5 gives 40, and overall 67 + 40*33/100 = 80.
                var percentage = ++processed * 100 / count;
                var progressEvent = new ProgressEvent { CurrentProgress = percentage, OverallProgress = 67 + percentage * 33 / 100, Message = item.Path };
                progress?.Report(progressEvent);

                foreach (var warning in warningList)
                {
                    // ProgressEvent is a struct, so each Report call gets its own copy of the
                    // event, holding this warning's message.
                    progressEvent.Message = $"{warning.Code}: {warning.Message}";
                    progressEvent.IsWarning = true;
                    progress?.Report(progressEvent);
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 100, Message = $"Definitions imported ({warnings} warning(s))." });
        }

        /// <summary>
        /// Lower numbers are created first. Types not listed get 60 and are created after reports.
        /// </summary>
        private static int GetImportPriority(ReportItemBase reportItem)
        {
            switch (reportItem)
            {
                case Folder _:
                    return 0;

                case DataSource _:
                    return 10;

                case DataSet _:
                    return 20;

                case MobileReport _:
                    return 30;

                case Resource _:
                    return 40;

                case Report _:
                    return 50;

                default:
                    return 60;
            }
        }
    }
}
