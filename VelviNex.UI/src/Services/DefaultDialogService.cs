/*
 * Wraps the Win32 open and save file dialogs so that callers get one path, a set of paths, or null
 * when the user cancels. Each method builds a new dialog, shows it modally, and reads the chosen
 * names only when ShowDialog returns true.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace VelviNex.UI.Services
{
    public class DefaultDialogService : IDialogService
    {
        /// <inheritdoc/>
        public virtual string? SelectOpenFilePath(string title, string? filter = null, string? initialPath = null)
        {
            // CheckFileExists makes the dialog refuse names that do not exist, and initialPath is
            // shown as the preselected file name.
            var fileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Filter = filter,
                Multiselect = false,
                Title = title,
                FileName = initialPath
            };

            // ShowDialog returns bool?, so "is true" treats both false and null as a cancel.
            return fileDialog.ShowDialog() is true ? fileDialog.FileName : null;
        }

        /// <inheritdoc/>
        public virtual ICollection<string?>? SelectOpenFilePaths(string title, string? filter = null)
        {
            var fileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Filter = filter,
                Multiselect = true,
                Title = title
            };

            return fileDialog.ShowDialog() is true ? fileDialog.FileNames : null;
        }

        /// <inheritdoc/>
        public virtual string? SelectSaveFilePath(string title, string? filter = null, string? initialPath = null)
        {
            // New names are accepted here, and OverwritePrompt asks the user to confirm before an
            // existing file is chosen.
            var fileDialog = new SaveFileDialog
            {
                CheckFileExists = false,
                Filter = filter,
                OverwritePrompt = true,
                Title = title,
                FileName = initialPath
            };

            return fileDialog.ShowDialog() is true ? fileDialog.FileName : null;
        }

    }
}
