using System;
using System.IO;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Provides a class access to a shared temporary folder and management of the files within.
    /// </summary>
    public sealed class TemporaryFileCollection : IDisposable
    {
        /// <summary>
        /// Lazy, so no folder exists until FolderPath is first read; the default Lazy mode creates
        /// only one folder even across threads.
        /// </summary>
        private readonly Lazy<string> _folderPath = new Lazy<string>(CreateTempFolder);

        /// <summary>
        /// Gets the folder path to access the temporary files.
        /// </summary>
        public string FolderPath => _folderPath.Value;

        /// <summary>
        /// Disposes the temporary folder and deletes it if created.
        /// </summary>
        public void Dispose()
        {
            // IsValueCreated avoids creating a folder only to delete it.
            if (_folderPath.IsValueCreated && Directory.Exists(FolderPath))
            {
                Directory.Delete(FolderPath, true);
            }
        }

        /// <summary>
        /// Checks if the specified file exists in the temporary folder.
        /// </summary>
        /// <param name="name">The file name.</param>
        public bool FileExists(string name)
        {
            return File.Exists(Path.Combine(FolderPath, name));
        }

        /// <summary>
        /// Checks if the specified folder exists in the temporary folder.
        /// </summary>
        /// <param name="name">The folder name.</param>
        public bool FolderExists(string name)
        {
            return Directory.Exists(Path.Combine(FolderPath, name));
        }

        /// <summary>
        /// Checks if the specified file or folder exists in the temporary folder.
        /// </summary>
        /// <param name="name">The file or folder name.</param>
        public bool Exists(string name)
        {
            string path = Path.Combine(FolderPath, name);
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Gets the full path of the specified file name holding the temporary file.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <returns></returns>
        public string GetFullPath(string name)
        {
            string path = Path.Combine(FolderPath, name);
            // Creates parent folders for nested names such as "a/b.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>
        /// Creates the specified file in the temporary folder and returns the full file path.
        /// </summary>
        /// <param name="name">The name of the file to create, or null to create a unique name.</param>
        /// <returns></returns>
        public string CreateFile(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString() + ".tmp";
            }
            // FileMode.CreateNew below throws if the file already exists.
            string path = Path.Combine(FolderPath, name).MakeUniquePath();

            // The empty using block leaves a zero-length file and releases its handle at once.
            using (new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
            }
            return path;
        }

        /// <summary>
        /// Creates the specified folder in the temporary folder and returns the full folder path.
        /// </summary>
        /// <param name="name">The name of the folder to create, or null to create a unique name.</param>
        /// <returns></returns>
        public string CreateFolder(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString() + ".tmp";
            }
            string path = Path.Combine(FolderPath, name).MakeUniquePath();
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates a unique folder within the windows temp root location.
        /// </summary>
        /// <returns></returns>
        public static string CreateTempFolder()
        {
            string path;
            do
            {
                // A new name is tried until no folder with that name exists.
                path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            }
            while (Directory.Exists(path));

            // Creating a directory that already exists does nothing, so a folder made between the
            // check and here is reused.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
