using System.Collections.Generic;

namespace VelviNex.UI.Services
{
    /// <summary>
    /// Asks the user for files to open or save.
    /// </summary>
    public interface IDialogService
    {
        string? SelectOpenFilePath(string title, string? filter = null, string? initialPath = null);

        ICollection<string?>? SelectOpenFilePaths(string title, string? filter = null);

        string? SelectSaveFilePath(string title, string? filter = null, string? initialPath = null);
    }
}
