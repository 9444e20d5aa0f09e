/*
 * Uploads a Reporting Services item or folder of items to a report server as a build step.
 * ExecuteAsync resolves the four configured values through the build context and loads the local
 * files into a Folder tree with Importer. It then rewrites shared data source references in that
 * tree with LinkSharedDataSources, and only afterwards imports it. That order matters because
 * linking edits the loaded items in place, so ImportAsync uploads the rewritten references.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.ReportingServices;
using VelviNex.ReportingServices.Models;

namespace VelviNex.BuildTool.Core.Models.Steps
{
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    [StepInfo("Report", "Upload Report Item", "Deploy an item to SQL Server Reporting Services.")]

    public class Report : Step
    {
        /// <summary>
        /// Resolved under the name "Server URL" and handed to ReportServer.Create, which opens the
        /// connection used for both lookups and upload.
        /// </summary>
        [DataMember(Order = 100)]
        [DisplayName("Server URL")]
        [Description("The Reporting Services server URL.")]
        public ExpressionValue<string> Server { get; set; }

        [DataMember(Order = 101)]
        [DisplayName("Path")]
        [Description("The path to the report item to be uploaded.")]
        public ExpressionValue<string> Path { get; set; }

        [DataMember(Order = 102)]
        [DisplayName("Target Folder")]
        [Description("The folder path to upload the report item to.")]
        public ExpressionValue<string> TargetFolderPath { get; set; }

        [DataMember(Order = 103)]
        [DisplayName("Shared Data Source Folder")]
        [Description("The folder path on the server containing shared data sources.")]
        public ExpressionValue<string> SharedDataSourceFolder { get; set; }

        public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
        {
            var reportServer = await context.ResolveValueAsync("Server URL", Server, cancellationToken: cancellationToken).ConfigureAwait(false);
            // Every file is collected (reports, data sources, data sets and resources) with its full
            // path, which the importer reads; a null list means the path did not resolve and fails
            // the step, while an empty list ends it with a log message.
            var (reportPathRoot, reportPaths) = await context.ResolveFileStructureAsync("Path", Path, true, "*", relativePaths: false, cancellationToken: cancellationToken).ConfigureAwait(false);
            var targetPath = await context.ResolveValueAsync("Target Folder", TargetFolderPath, cancellationToken: cancellationToken).ConfigureAwait(false);
            // May resolve to null or empty; in that case FindSharedDataSource searches only the
            // item's own local folder and the server folder at the same path.
            var sharedDataSourcePath = await context.ResolveValueAsync("Shared Data Source Folder", SharedDataSourceFolder, cancellationToken: cancellationToken).ConfigureAwait(false);

            if (reportPaths == null)
            {
                throw new BuildProcessException($"Report file not found.");
            }

            if (reportPaths.Count == 0)
            {
                context.Log("Report folder is empty.");
                return;
            }

            // A null or empty target folder means the server root, so items upload to "/".
            if (String.IsNullOrEmpty(targetPath))
            {
                targetPath = "/";
            }

            // The server object is disposed when the block ends, so linking and importing both
            // have to run inside it.
            using (var reports = ReportServer.Create(reportServer))
            {
                var importer = new Importer(reports, targetPath, false);
                // Builds the in-memory Folder tree from the collected files; its AllItems and
                // GetFolder are what linking walks and searches.
                var structure = await importer.LoadFilesAsync(reportPathRoot, reportPaths, context, cancellationToken).ConfigureAwait(false);

                context.Log("Linking shared data sources.");
                // Must run between LoadFilesAsync and ImportAsync, since it changes
                // SharedDataSourceName and DataSourceReference on the loaded items before they are
                // uploaded.
                await LinkSharedDataSources(context, reports, structure, sharedDataSourcePath, cancellationToken).ConfigureAwait(false);

                await importer.ImportAsync(structure, context, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Rewrites each shared data source reference in the tree to the full path of a matching
        /// data source, found locally or on the server; references with no match are left as they
        /// were.
        /// </summary>
        private static async Task LinkSharedDataSources(BuildContext context, IReportServer reports, Folder structure, string sharedDataSourcePath, CancellationToken cancellationToken)
        {
            // Server folders are cached across items. This one holds the last folder loaded at an
            // item's own path, so items in /Sales, /Sales, /HR trigger two loads.
            Folder serverCurrentFolder = null;
            // Loaded at most once per call, on the first miss that reaches the server shared
            // folder.
            Folder serverSharedDataSourceFolder = null;

            // Searches four places in order: the item's local folder, the same path on the server,
            // the local shared folder, and the server shared folder. Names compare
            // case-insensitively, and the first hit wins.
            async Task<string> FindSharedDataSource(ReportItemBase reportItem, string dataSourceName)
            {
                // Only the last path segment is matched, so a reference such as "Data
                // Sources/Main" is looked up as "Main".
                dataSourceName = System.IO.Path.GetFileName(dataSourceName);

                // look in local folder
                var match = reportItem.Folder.Children.OfType<DataSource>().FirstOrDefault(
                    ds => String.Equals(ds.Name, dataSourceName, StringComparison.OrdinalIgnoreCase));

                // look on server
                if (match == null)
                {
                    // On the first call the cache is null, so its path differs and the folder is
                    // loaded.
                    if (serverCurrentFolder?.Path != reportItem.Folder.Path)
                    {
                        try
                        {
                            serverCurrentFolder = await reports.LoadReportFolderAsync(reportItem.Folder.Path, false, false, false, new CatalogItemType[] { CatalogItemType.DataSource })
                                .ConfigureAwait(false);
                        }
                        catch
                        {
                            // A failed load is cached as an empty folder with the item's path.
                            // Later items in the same folder then skip the server request and
                            // simply find no match there.
                            serverCurrentFolder = new Folder();
                            serverCurrentFolder.SetPath(reportItem.Folder.Path);
                        }
                    }

                    if (serverCurrentFolder != null)
                    {
                        match = serverCurrentFolder.Children.OfType<DataSource>().FirstOrDefault(
                            ds => String.Equals(ds.Name, dataSourceName, StringComparison.OrdinalIgnoreCase));
                    }

                    if (match == null && !string.IsNullOrEmpty(sharedDataSourcePath))
                    {
                        // look in local shared data source folder
                        if (sharedDataSourcePath.StartsWith(structure.Path, StringComparison.OrdinalIgnoreCase) ||
                            (sharedDataSourcePath[0] != '/' && sharedDataSourcePath[0] != '\\'))
                        {
                            // The local shared folder is consulted only when the path starts with
                            // the tree's root path or is relative (first character not '/' or
                            // '\'). For example, "Shared" qualifies, but "/Shared" qualifies only
                            // if the root path is a prefix of it.
                            var sdsFolder = structure.GetFolder(sharedDataSourcePath);
                            if (sdsFolder != null)
                            {
                                match = sdsFolder.Children.OfType<DataSource>().FirstOrDefault(
                                    ds => String.Equals(ds.Name, dataSourceName, StringComparison.OrdinalIgnoreCase));
                            }
                        }

                        // look in server shared data source folder
                        if (match == null)
                        {
                            // A failed load leaves an empty folder rather than null, so the server
                            // is not asked again for later items.
                            if (serverSharedDataSourceFolder == null)
                            {
                                try
                                {
                                    serverSharedDataSourceFolder = await reports.LoadReportFolderAsync(sharedDataSourcePath, false, false, false, new CatalogItemType[] { CatalogItemType.DataSource })
                                        .ConfigureAwait(false);
                                }
                                catch
                                {
                                    serverSharedDataSourceFolder = new Folder();
                                }
                            }
                            
                            if (serverSharedDataSourceFolder != null)
                            {
                                match = serverSharedDataSourceFolder.Children.OfType<DataSource>().FirstOrDefault(
                                    ds => String.Equals(ds.Name, dataSourceName, StringComparison.OrdinalIgnoreCase));
                            }
                        }
                    }
                }

                // Returns the matched data source's path, or null when all four searches miss.
                return match?.Path;
            }

            // Enumerate report manifest.
            foreach (var reportItem in structure.AllItems)
            {
                // Only reports and data sets carry data source references; every other item type
                // passes through unchanged.
                switch (reportItem)
                {
                    // If this is a report, check its data source references.
                    case VelviNex.ReportingServices.Models.Report report:
                        // Iterate report data sources.
                        foreach (var connection in report.DataSourceReferences)
                        {
                            // If data source is shared, dereference any relative paths and reset the path.
                            if (connection.IsSharedDataSource)
                            {
                                // The explicit shared data source name is preferred; when it is
                                // empty, the connection's own name is used instead.
                                var linkedPath = await FindSharedDataSource(report, String.IsNullOrEmpty(connection.SharedDataSourceName) ? connection.Name : connection.SharedDataSourceName).ConfigureAwait(false);

                                if (linkedPath != null)
                                {
                                    connection.SharedDataSourceName = linkedPath;
                                    context.Log($"Linked data source '{connection.Name}' for '{report.Path}' to '{linkedPath}'");
                                }
                            }
                        }
                        break;
                    case DataSet dataSet:
                        {
                            // A data set has a single reference, which is resolved the same way as
                            // a report connection.
                            var linkedPath = await FindSharedDataSource(dataSet, dataSet.DataSourceReference).ConfigureAwait(false);

                            if (linkedPath != null)
                            {
                                dataSet.DataSourceReference = linkedPath;
                                context.Log($"Linked data set '{dataSet.Path}' to '{linkedPath}'");
                            }
                        }
                        break;
                }

                // Cancellation is checked once per item, so it takes effect between items rather
                // than during a server lookup.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
