using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents the collection of files that are to be included in
    /// a build output package.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class Contents : BaseObject, IDisposable
    {
        /// <summary>
        /// A collection of files to be included in the package.
        /// </summary>
        [DataMember(Order = 2)]
        public Collection<File> Files { get; private set; } = new Collection<File>();

        /// <summary>
        /// Releases any resources held by instances of this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases any resources held by instances of this class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Contents owns its files: disposing it disposes each one.
                foreach (var file in Files)
                {
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the file with the specified name.
        /// </summary>
        /// <param name="path">The name of the file to find.</param>
        /// <returns>A file object, or <c>null</c> if no such file exists.</returns>
        public File Get(string path)
        {
            // Ordinal, case-sensitive match on the whole relative name. A null path matches a file
            // whose name is null.
            return Files.FirstOrDefault(f => string.Equals(f.Name, path));
        }

        /// <summary>
        /// Extracts all of the files in this collection into a target directory.
        /// </summary>
        /// <param name="targetPath">The target path to extract file information into.</param>
        /// <param name="cancellationToken">A token that is monitored to terminate the process.</param>
        /// <remarks>
        /// File names in this collection can include relative path information that will be
        /// preserved during the extract operation.
        /// </remarks>
        public async Task ExtractAllAsync(string targetPath, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (targetPath == null)
            {
                throw new ArgumentNullException(nameof(targetPath));
            }

            // An empty target means the current directory, and relative targets resolve against it
            // too.
            var basePath = Path.GetFullPath(targetPath.Length == 0 ? "." : targetPath);

            // Files are written in order. If one fails or the token is cancelled, the files
            // already extracted stay on disk. Existing files are overwritten.
            foreach (var file in Files)
            {
                var filePath = GetExtractPath(basePath, file.Name);
                var directoryPath = Path.GetDirectoryName(filePath);

                Directory.CreateDirectory(directoryPath);

                using (var stream = file.Open())
                using (var targetStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await stream.CopyToAsync(targetStream, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Resolves the full path of a file name below a base directory.
        /// </summary>
        private static string GetExtractPath(string basePath, string name)
        {
            // The trailing separator stops a sibling with a shared prefix from passing: with base
            // /out, the path /out2/a is rejected.
            var root = Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar;
            // Path.Combine returns a rooted name unchanged, and GetFullPath folds ".." segments,
            // so "../x" or an absolute name fails the check. An empty name resolves to the base
            // itself and is rejected too.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            if (!fullPath.StartsWith(root, StringComparison.Ordinal))
            {
                throw new InvalidDataException($"The file name '{name}' resolves outside of the target directory.");
            }

            return fullPath;
        }
    }
}
