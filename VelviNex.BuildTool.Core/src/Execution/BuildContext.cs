/*
 * Holds the per-task state of a build run and turns the package's expression values into concrete
 * data. ResolveValueAsync takes a literal or an expression. Literal strings have their $(name)
 * placeholders filled in through ResolveExpressionAsync, which reads parameter values, context
 * variables, package file contents or names, or the results of running a package PowerShell or SQL
 * script as an ad-hoc step. The path helpers pass a resolved value to ResolvePathsAsync, which
 * copies missing relative files out of the package into the temporary folder, extracts zip files
 * and expands folders into sorted listings. Parameter values are the environment's own dictionary,
 * so writes through SetValue change what later resolutions see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Core.Models;
using VelviNex.ReportingServices;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Provides functionality that is scoped to a specific build task.
    /// </summary>
    public sealed class BuildContext : IDisposable, IProgress<ProgressEvent>
    {
        /// <summary>
        /// Maps each context variable name to a getter that is evaluated against a context only at
        /// lookup time, so the values follow the current task and credentials. Keys match
        /// case-insensitively, so $(taskid) and $(TaskID) both resolve. TaskID and TaskName yield
        /// null while no task is current.
        /// </summary>
        private static readonly IDictionary<string, Func<BuildContext, object>> _contextVariables =
            new Dictionary<string, Func<BuildContext, object>>(StringComparer.InvariantCultureIgnoreCase)
            {
                ["PSFServer"] = context => context.Credentials.Server,
                ["PSFDatabase"] = context => context.Credentials.Database,
                ["PSFCompanyCode"] = context => context.Credentials.CompanyCode,
                ["PSFUserID"] = context => context.Credentials.UserId,
                ["TaskID"] = context => context.CurrentTask?.Definition.Id,
                ["TaskName"] = context => context.CurrentTask?.Definition.Title,
                ["PackageID"] = context => context.Package.Process.Id,
                ["PackageName"] = context => context.Package.Process.Name,
                ["PackageVersion"] = context => context.Package.Process.Version,
            };

        /// <summary>
        /// Occurs when a message is logged.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageLogged;

        public BuildPackage Package { get; }

        public IBuildEnvironment Environment { get; }

        /// <summary>
        /// Returns the environment's dictionary itself, so reads and writes here and in the
        /// environment act on the same entries.
        /// </summary>
        public IDictionary<string, object> ParameterValues => Environment.ParameterValues;

        public IDatabase Database => Environment.Database;

        public IFinancialsCredentials Credentials => Environment.Credentials;

        /// <summary>
        /// Gets a collection of temporary files which are cleaned up when the context is disposed.
        /// </summary>
        public TemporaryFileCollection TemporaryFiles { get; } = new TemporaryFileCollection();

        /// <summary>
        /// Created with this context and disposed together with it.
        /// </summary>
        private ExecutionTraceListener TraceListener { get; }

        /// <summary>
        /// Set by the caller. It drives the task prefix in Log, the TaskID and TaskName context
        /// variables, and which task result OnMessageLogged appends to.
        /// </summary>
        public ExecutionTask CurrentTask { get; set; }

        public BuildContext(BuildPackage package, IBuildEnvironment environment)
        {
            Package = package ?? throw new ArgumentNullException(nameof(package));
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            TraceListener = new ExecutionTraceListener(this);
        }

        public void Dispose()
        {
            // Releases the temporary files first, which includes anything ResolvePathsAsync copied
            // out of the package or extracted from archives. The trace listener is released after
            // that.
            TemporaryFiles.Dispose();
            TraceListener.Dispose();
        }


        /// <summary>
        /// Produces the final value for a named property from a literal, an expression, or neither
        /// (then defaultValue), and logs it under name. isPassword can also be raised by any
        /// embedded or direct expression that reads a Password parameter. In that case the log
        /// shows one asterisk per character, so a 6-character secret logs as '******'.
        /// </summary>
        public async Task<T> ResolveValueAsync<T>(
            string name,
            ExpressionValue<T> value,
            T defaultValue = default,
            bool isPassword = false,
            CancellationToken cancellationToken = default)
        {
            // Resolve the value.
            T finalValue;
            if (value.IsValue)
            {
                finalValue = value.Value;

                // If the result is a string then resolve any embedded expressions.
                if (finalValue is string finalString)
                {
                    // Replaces each $(...) placeholder, matching lazily up to the first ')', so
                    // 'a$(X)b$(Y)' finds the names X and Y. Names are checked against parameters
                    // before context variables, so a parameter named TaskID shadows the context
                    // variable. Unknown names become empty strings rather than staying in the
                    // text.
                    finalValue = (T)(object)await finalString.RegexReplaceAsync(@"\$\((.+?)\)", async m =>
                    {
                        var expressionText = m.Groups[1].Value;
                        // The Expression is turned back into text and parsed again by
                        // ResolveExpressionAsync, where its Type selects which lookup runs.
                        var expression = new Expression { Parameter = expressionText };
                        if (ParameterValues.ContainsKey(expressionText))
                        {
                            expression.Type = ExpressionType.Parameter;
                        }
                        else if (_contextVariables.ContainsKey(expressionText))
                        {
                            expression.Type = ExpressionType.Context;
                        }
                        else
                        {
                            return string.Empty;
                        }

                        var (embeddedValue, embeddedIsPassword) = await ResolveExpressionAsync<string>(expression.ToString(), string.Empty, cancellationToken).ConfigureAwait(false);
                        if (embeddedIsPassword)
                        {
                            isPassword = true;
                        }

                        return embeddedValue;
                    }).ConfigureAwait(false);
                }
            }
            else if (value.IsExpression)
            {
                (finalValue, var expressionIsPassword) = await ResolveExpressionAsync(value.Expression, defaultValue, cancellationToken).ConfigureAwait(false);
                if (expressionIsPassword)
                {
                    isPassword = true;
                }
            }
            else
            {
                // Used when the value is neither a literal nor an expression. The default is still
                // logged.
                finalValue = defaultValue;
            }

            Log($"Parameter '{name}' = '{(isPassword ? new string('*', finalValue?.ToString()?.Length ?? 0) : Conversion.ToString(finalValue))}'");

            return finalValue;
        }

        /// <summary>
        /// Returns the expression's value converted to T, together with whether it came from a
        /// parameter declared as Password. Only Parameter expressions can set that flag. An
        /// unparsable expression, an unknown name or a missing package file yields (defaultValue,
        /// false) instead of throwing.
        /// </summary>
        public async Task<(T value, bool isPassword)> ResolveExpressionAsync<T>(
            string expressionText,
            T defaultValue = default,
            CancellationToken cancellationToken = default)
        {
            var expression = Expression.TryParse(expressionText);
            if (expression.Type == null)
            {
                return (defaultValue, false);
            }

            var isPassword = false;
            object value;
            switch (expression.Type)
            {
                case ExpressionType.Parameter:
                    if (!ParameterValues.TryGetValue(expression.Parameter, out value))
                    {
                        return (defaultValue, false);
                    }

                    // Finds the parameter's declaration in the package process by exact,
                    // case-sensitive name. A value with no matching declaration counts as not a
                    // password.
                    isPassword = Package.Process.Parameters.FirstOrDefault(p => p.Name == expression.Parameter)?.Type == ParameterType.Password;
                    break;

                case ExpressionType.Context:
                    if (!_contextVariables.TryGetValue(expression.Parameter, out var valueAccessor))
                    {
                        return (defaultValue, false);
                    }

                    // The getter runs now, against this context's current state.
                    value = valueAccessor(this);
                    break;

                case ExpressionType.File:
                case ExpressionType.FilePath:
                case ExpressionType.PowerShell:
                case ExpressionType.SqlScript:
                    // All four file-based types name an entry in the package contents. A missing
                    // entry returns the default before any file is read or any script runs.
                    var file = Package.Contents.Get(expression.Parameter);
                    if (file == null)
                    {
                        return (defaultValue, false);
                    }

                    switch (expression.Type)
                    {
                        case ExpressionType.File:
                            {
                                using var fileStream = file.Open();
                                using var textReader = new StreamReader(fileStream);
                                // Reads the whole entry as text.
                                value = await textReader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
                            }
                            break;

                        case ExpressionType.FilePath:
                            // Yields only the entry's name, not a location on disk.
                            value = file.Name;
                            break;

                        case ExpressionType.PowerShell:
                            {
                                // Runs the package script as an ad-hoc step whose Results
                                // expression targets the '__Result' parameter. That parameter is
                                // then read back through ResolveValueAsync, which also logs it
                                // under the name 'Result'. The DataSet is narrowed to the shape T
                                // asks for: the whole set, one table, one row, or a single value
                                // through the Scalar helpers.
                                var step = new Models.Steps.PowerShell
                                {
                                    Path = file.Name,
                                    Title = expressionText,
                                    Results = ExpressionValue<DataSet>.FromExpression(ExpressionType.Parameter, "__Result"),
                                };

                                await step.ExecuteAsync(this, cancellationToken).ConfigureAwait(false);
                                var results = await ResolveValueAsync("Result", step.Results, cancellationToken: cancellationToken).ConfigureAwait(false);
                                if (typeof(T) == typeof(DataSet))
                                {
                                    value = results;
                                }
                                else if (typeof(T) == typeof(DataTable))
                                {
                                    value = results.ScalarTable();
                                }
                                else if (typeof(T) == typeof(DataRow))
                                {
                                    value = results.ScalarRow();
                                }
                                else
                                {
                                    value = results.ScalarValue();
                                }
                            }
                            break;

                        case ExpressionType.SqlScript:
                            {
                                // Same flow as the PowerShell case, with the script run against
                                // the database named in the credentials.
                                var step = new Models.Steps.SqlScript
                                {
                                    Path = file.Name,
                                    Database = Credentials.Database,
                                    Title = expressionText,
                                    Results = ExpressionValue<DataSet>.FromExpression(ExpressionType.Parameter, "__Result"),
                                };

                                await step.ExecuteAsync(this, cancellationToken).ConfigureAwait(false);
                                var results = await ResolveValueAsync("Result", step.Results, cancellationToken: cancellationToken).ConfigureAwait(false);
                                if (typeof(T) == typeof(DataSet))
                                {
                                    value = results;
                                }
                                else if (typeof(T) == typeof(DataTable))
                                {
                                    value = results.ScalarTable();
                                }
                                else if (typeof(T) == typeof(DataRow))
                                {
                                    value = results.ScalarRow();
                                }
                                else
                                {
                                    value = results.ScalarValue();
                                }
                            }
                            break;

                        default:
                            return (defaultValue, false);
                    }
                    break;

                default:
                    return (defaultValue, false);
            }

            // Passes default(T), not the caller's defaultValue, as the argument to the conversion.
            return (value.To(default(T)), isPassword);
        }

        /// <summary>
        /// Single-file helper. It allows files only and returns absolute paths. expansionFilter is
        /// default, which for string is null, so folders and zip files are not expanded: a folder
        /// path throws further down. The result is the first path, or null when nothing resolved.
        /// </summary>
        public async Task<string> ResolveFilePathAsync(string name, ExpressionValue<string> value, bool checkExists = true, CancellationToken cancellationToken = default) =>
            (await ResolvePathsAsync(name, value, checkExists, false, true, default, false, cancellationToken).ConfigureAwait(false)).paths?.FirstOrDefault();

        public async Task<string> ResolveFilePathAsync(string path, bool checkExists = true, CancellationToken cancellationToken = default) =>
            (await ResolvePathsAsync(path, checkExists, false, true, default, false, cancellationToken).ConfigureAwait(false)).paths?.FirstOrDefault();

        /// <summary>
        /// Expands a folder or zip file into the full paths of all files matching expansionFilter,
        /// searched recursively. A plain file resolves to a one-element list.
        /// </summary>
        public async Task<ICollection<string>> ResolveFilePathsAsync(string name, ExpressionValue<string> value, bool checkExists = true, string expansionFilter = "*", CancellationToken cancellationToken = default) =>
            (await ResolveFileStructureAsync(name, value, checkExists, expansionFilter, false, cancellationToken).ConfigureAwait(false)).structure;

        public async Task<ICollection<string>> ResolveFilePathsAsync(string path, bool checkExists = true, string expansionFilter = "*", CancellationToken cancellationToken = default) =>
            (await ResolveFileStructureAsync(path, checkExists, expansionFilter, false, cancellationToken).ConfigureAwait(false)).structure;

        /// <summary>
        /// Returns the root folder plus, by default, entries relative to that root. allowFolders is
        /// false, so only files are listed.
        /// </summary>
        public Task<(string rootPath, ICollection<string> structure)> ResolveFileStructureAsync(string name, ExpressionValue<string> value, bool checkExists = true, string expansionFilter = "*", bool relativePaths = true, CancellationToken cancellationToken = default) =>
            ResolvePathsAsync(name, value, checkExists, false, true, expansionFilter, relativePaths, cancellationToken);

        public Task<(string rootPath, ICollection<string> structure)> ResolveFileStructureAsync(string path, bool checkExists = true, string expansionFilter = "*", bool relativePaths = true, CancellationToken cancellationToken = default) =>
            ResolvePathsAsync(path, checkExists, false, true, expansionFilter, relativePaths, cancellationToken);

        /// <summary>
        /// Resolves the named expression value to a string, then treats that string as the path.
        /// </summary>
        private async Task<(string rootPath, ICollection<string> paths)> ResolvePathsAsync(string name, ExpressionValue<string> value, bool checkExists, bool allowFolders, bool allowFiles, string expansionFilter, bool relativePaths, CancellationToken cancellationToken = default)
        {
            var resolvedValue = await ResolveValueAsync(name, value, cancellationToken: cancellationToken).ConfigureAwait(false);
            return await ResolvePathsAsync(resolvedValue, checkExists, allowFolders, allowFiles, expansionFilter, relativePaths, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a path into a root and a list of entries. Blank input, or allowing neither folders
        /// nor files, returns default, which is (null, null).
        /// </summary>
        private async Task<(string rootPath, ICollection<string> paths)> ResolvePathsAsync(string path, bool checkExists, bool allowFolders, bool allowFiles, string expansionFilter, bool relativePaths, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return default;
            }
            if (!allowFolders && !allowFiles)
            {
                return default;
            }

            // Relative paths are rooted in the temporary folder. When nothing exists there yet,
            // the package entry with the same relative name is copied out first. Later calls find
            // the copy and reuse it.
            if (!path.IsFullyQualifiedPath())
            {
                var relativePath = path;
                path = TemporaryFiles.GetFullPath(relativePath);
                if (!Directory.Exists(path) && !System.IO.File.Exists(path))
                {
                    var existingFile = Package.Contents.Get(relativePath);
                    if (existingFile != null)
                    {
                        using var fileStream = existingFile.Open();
                        using var targetStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                        await fileStream.CopyToAsync(targetStream, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            if (!string.IsNullOrEmpty(expansionFilter))
            {
                // The extension comparison is ordinal and case-sensitive, so 'A.ZIP' is handled as
                // an ordinary file. Each call extracts into a new unique folder under '_extract'
                // in the temporary folder. path then points at that folder, so the directory
                // expansion below lists the extracted files.
                if (string.Equals(Path.GetExtension(path), ".zip") && System.IO.File.Exists(path))
                {
                    var extractPaths = new List<string>();
                    var extractRoot = TemporaryFiles.GetFullPath("_extract\\" + Path.GetFileName(path)).MakeUniquePath();
                    Log($"Extracting '{path}' to '{extractRoot}'.");
                    Directory.CreateDirectory(extractRoot);

                    using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    using var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read, true);
                    // The trailing separator stops a sibling folder from passing the prefix test.
                    // With root '...\_extract\a.zip', a path under '...\_extract\a.zip2' would
                    // otherwise match.
                    var extractRootPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(extractRoot)) + Path.DirectorySeparatorChar;
                    foreach (var entry in zipArchive.Entries)
                    {
                        // Entries with an empty Name are folder entries and write no file.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            var extractPath = TemporaryFiles.GetFullPath(Path.Combine(extractRoot, entry.FullName));
                            // An entry whose normalized path leaves the extraction folder, for
                            // example '../x.txt', stops the whole resolution with an exception.
                            if (!Path.GetFullPath(extractPath).StartsWith(extractRootPrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidOperationException($"The archive entry '{entry.FullName}' in '{path}' would be extracted outside of '{extractRoot}'.");
                            }

                            using var fileStream = entry.Open();
                            using var targetStream = new FileStream(extractPath, FileMode.Create, FileAccess.Write);
                            await fileStream.CopyToAsync(targetStream, cancellationToken).ConfigureAwait(false);
                            
                            extractPaths.Add(extractPath);
                        }
                    }

                    Log($"{extractPaths.Count} file(s) extracted.");
                    path = extractRoot;
                }

                // Expansion only runs when a filter was given. A zip file that was extracted
                // always arrives here as a folder.
                if (Directory.Exists(path))
                {
                    string[] paths;
                    if (allowFolders && allowFiles)
                    {
                        paths = Directory.GetFileSystemEntries(path, expansionFilter, SearchOption.AllDirectories);
                    }
                    else if (allowFolders)
                    {
                        paths = Directory.GetDirectories(path, expansionFilter, SearchOption.AllDirectories);
                    }
                    else if (allowFiles)
                    {
                        paths = Directory.GetFiles(path, expansionFilter, SearchOption.AllDirectories);
                    }
                    else
                    {
                        return (path, Array.Empty<string>());
                    }
                    // Sorts with the default string comparer so listings come back in a stable
                    // order.
                    Array.Sort(paths);
                    if (relativePaths)
                    {
                        for (var i = 0; i < paths.Length; i++)
                        {
                            // Strips the root and any leading separators. Root 'C:\t\dir' and
                            // entry 'C:\t\dir\sub\a.txt' give 'sub\a.txt'.
                            paths[i] = paths[i].Substring(path.Length).TrimStart(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                        }
                    }
                    return (path, paths);
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                return default;
            }

            // Splits the path into its directory and file name, so 'C:\t\a.txt' gives 'C:\t' and
            // 'a.txt'.
            var directory = Path.GetDirectoryName(path);
            var fileName = path.Substring(directory.Length).TrimStart(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            // Without an existence check, the single path is returned as is, whether it names a
            // file, a folder or nothing.
            if (!checkExists)
            {
                return (directory, new[] { relativePaths ? fileName : path });
            }

            // A path that exists but is of a kind that is not allowed throws, as does a path that
            // does not exist at all.
            if (Directory.Exists(path))
            {
                if (!allowFolders)
                {
                    throw new InvalidOperationException($"The path '{path}' is to a folder but a file was expected.");
                }

                return (directory, new[] { relativePaths ? fileName : path });
            }

            if (System.IO.File.Exists(path))
            {
                if (!allowFiles)
                {
                    throw new InvalidOperationException($"The path '{path}' is to a file but a directory was expected.");
                }

                return (directory, new[] { relativePaths ? fileName : path });
            }

            throw new InvalidOperationException($"The path '{path}' does not exist.");
        }

        /// <summary>
        /// Stores a value only when the target is a Parameter expression, writing into the shared
        /// parameter dictionary. Literals and other expression types are ignored silently.
        /// </summary>
        public void SetValue<T>(ExpressionValue<T> expressionValue, T value)
        {
            if (!expressionValue.IsExpression)
            {
                return;
            }

            var expression = Expression.TryParse(expressionValue.Expression);
            if (expression.Type == ExpressionType.Parameter)
            {
                ParameterValues[expression.Parameter] = value;
            }
        }

        public static ICollection<string> GetContextVariableNames() => _contextVariables.Keys;

        /// <summary>
        /// Evaluates every getter now. With no current task, TaskID and TaskName are null.
        /// </summary>
        public IDictionary<string, object> GetContextVariables() => _contextVariables.ToDictionary(x => x.Key, x => x.Value(this));

        /// <summary>
        /// Throws for the first declared parameter that is not Hidden and whose value is missing,
        /// null according to IsNull, or an empty string. Whitespace-only strings pass, and Hidden
        /// parameters may be absent.
        /// </summary>
        public void EnsureParameterValues()
        {
            foreach (var parameter in Package.Process.Parameters)
            {
                if (parameter.Type != ParameterType.Hidden &&
                    (!ParameterValues.TryGetValue(parameter.Name, out var parameterValue) ||
                        parameterValue.IsNull() ||
                        parameterValue is string parameterValueString && string.IsNullOrEmpty(parameterValueString)))
                {
                    throw new InvalidOperationException($"No value provided for the '{parameter.Name}' parameter.");
                }
            }
        }

        public void Log(Exception ex) => Log(ex.ToString());

        /// <summary>
        /// Prefixes the message with the current task's id, e.g. 'Task 5 ...', and writes it to
        /// Trace. It does not call OnMessageLogged itself.
        /// </summary>
        public void Log(string message)
        {
            if (CurrentTask?.Definition != null)
            {
                message = $"Task {CurrentTask.Definition.Id} {message}";
            }
            System.Diagnostics.Trace.WriteLine(message);
        }

        #region IProgress<ProgressEvent>

        void IProgress<ProgressEvent>.Report(ProgressEvent value)
        {
            // Right-aligns both percentages in four characters, so 7 and 42 give '   7%   42%
            // ...'.
            Log($"{value.CurrentProgress,4}% {value.OverallProgress,4}% {value.Message}");
        }

        #endregion

        /// <summary>
        /// Stamps the message with the local time as HH:mm:ss. It appends to the current task's
        /// result log with no separator added, so any line break must already be part of the
        /// message.
        /// </summary>
        internal void OnMessageLogged(string message)
        {
            message = $"[{DateTimeOffset.Now:HH:mm:ss}] {message}";
            if (CurrentTask != null)
            {
                CurrentTask.Result.Log += message;
            }
            MessageLogged?.Invoke(this, new MessageEventArgs(message));
        }
    }
}
