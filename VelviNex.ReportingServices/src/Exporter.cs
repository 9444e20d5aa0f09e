/*
 * Packs a report server folder tree into a zip archive, with one entry per item definition.
 * ExportAsync runs three phases in order. It loads the structure under ExportPath, loads every
 * item's definition, then walks the tree depth-first and writes each definition to an entry named
 * by GetEntryPath. Progress moves through the phases on one overall scale of 0–33, 34–66 and
 * 67–100.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using VelviNex.ReportingServices.Models;

namespace VelviNex.ReportingServices
{
	public class Exporter
	{
		public IReportServer Connection { get; }
		public string ExportPath { get; }
		/// <summary>
		/// When false, the ExportPath prefix is cut from entry names, so the archive root is the
		/// exported folder itself.
		/// </summary>
		public bool PreserveFolderStructure { get; }
		public bool ReduceDefinitionSizes { get; }

		public Exporter(
			IReportServer connection,
			string exportPath = "/",
			bool preserveFolderStructure = false,
			bool reduceDefinitionSizes = false)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			ExportPath = exportPath ?? throw new ArgumentNullException(nameof(exportPath));
			PreserveFolderStructure = preserveFolderStructure;
			ReduceDefinitionSizes = reduceDefinitionSizes;
		}

		/// <summary>Exports the report structure to the specified archive file.</summary>
		/// <param name="filePath">File path to store the archive.</param>
		/// <param name="progress">Report progress updates.</param>
		public async Task ExportAsync(string filePath, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
		{
			using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				await ExportAsync(stream, progress, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>Exports the report structure to the output stream as a archive.</summary>
		/// <param name="outputStream">The output stream that the archive will be saved to.</param>
		/// <param name="progress">Report progress updates.</param>
		public async Task ExportAsync(Stream outputStream, IProgress<ProgressEvent> progress = null, CancellationToken cancellationToken = default)
		{
			if (outputStream == null)
				throw new ArgumentNullException(nameof(outputStream));

			progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 0, Message = "Loading report structure." });
			var structure = await Connection.LoadReportFolderAsync(ExportPath, true).ConfigureAwait(false);
			cancellationToken.ThrowIfCancellationRequested();
			var itemCount = structure.AllItems.Count();
			progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 33, Message = $"Report structure loaded, {itemCount} item(s)." });

			progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 34, Message = "Loading definitions." });
			foreach (var item in structure.AllItems)
			{
				// Definitions load one at a time, and cancellation is checked only between items.
				await Connection.LoadDefinitionAsync(item).ConfigureAwait(false);
				cancellationToken.ThrowIfCancellationRequested();
			}
			progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 66, Message = "Definitions loaded." });

			progress?.Report(new ProgressEvent { CurrentProgress = 0, OverallProgress = 67, Message = "Creating archive." });
			// leaveOpen is true, so disposing the archive writes its central directory but leaves
			// the caller's stream open.
			using (var archive = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
			{
				var processed = 0;
				async Task ProcessAsync(ReportItemBase item)
				{
					// The counter rises for every visited item, including ones with no definition
					// or no entry path, but progress is reported only after a write.
					processed++;

					// Store definition into archive
					if (item.Definition != null)
					{
						var entryPath = GetEntryPath(item);
						if (!string.IsNullOrEmpty(entryPath))
						{
							if (ReduceDefinitionSizes)
								item.ShrinkDefinition();

							var entry = archive.CreateEntry(entryPath, CompressionLevel.Optimal);
							using (var entryStream = entry.Open())
								await entryStream.WriteAsync(item.Definition, 0, item.Definition.Length, cancellationToken).ConfigureAwait(false);

							// This is integer arithmetic: with 5 of 20 items processed, percentage
							// is 25 and overall progress is 67 + 825 / 100 = 75.
							var percentage = processed * 100 / itemCount;
							progress?.Report(new ProgressEvent { CurrentProgress = percentage, OverallProgress = 67 + percentage * 33 / 100, Message = item.Path });
						}
					}

					// Process children
					if (item is Folder folder)
						foreach (var child in folder.Children)
							await ProcessAsync(child).ConfigureAwait(false);
				};

				// The walk starts at the root's children, so the root folder itself gets no entry.
				foreach (var child in structure.Children)
					await ProcessAsync(child).ConfigureAwait(false);
			}
			progress?.Report(new ProgressEvent { CurrentProgress = 100, OverallProgress = 100, Message = "Archive created." });
		}

		/// <summary>
		/// Builds the archive entry name from the item's server path. With ExportPath "/Sales" and
		/// a report at "/Sales/Q1", the prefix is cut to leave "/Q1". Then ".rdl" is appended and
		/// the leading slash is trimmed, giving "Q1.rdl". A null or empty path is returned
		/// unchanged, and the caller then writes no entry.
		/// </summary>
		string GetEntryPath(ReportItemBase item)
		{
			var path = item.Path;
			if (!string.IsNullOrEmpty(path))
			{
				// Cut base directory
				if (!PreserveFolderStructure && path.StartsWith(ExportPath, StringComparison.OrdinalIgnoreCase))
					path = path.Substring(ExportPath.Length);

				// Append default extension
				var extension = FileSystem.GetDefaultExtension(item);
				// The extension is not added again when the path already ends with it in any
				// letter case.
				if (!string.IsNullOrEmpty(extension) && !string.Equals(extension, Path.GetExtension(path), StringComparison.OrdinalIgnoreCase))
					path += extension;

				// Clean up slashes
				if (path.Any(c => c == '\\'))
					path = path.Replace('\\', '/');
				// Leading and trailing slashes are removed so the entry name is relative inside
				// the archive.
				if (path.Length > 0)
					if (path[0] == '/' || path[0] == '\\' || path[path.Length - 1] == '/' || path[path.Length - 1] == '\\')
						path = path.Trim('/', '\\');
			}
			return path;
		}
	}
}
