using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Serialization;

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// Represents a build package.
    /// </summary>
    public sealed class BuildPackage : IDisposable
    {
        #region Constants

        /// <summary>
        /// The XML namespace for the metadata.
        /// </summary>
        public const string Namespace = "http://www.vendor.example/buildtools";

        #endregion

        #region Static Members

        /// <summary>
        /// The current schema version.
        /// </summary>
        public static readonly int CurrentSchemaVersion = 1;

        /// <summary>
        /// The path name within the archive for the package schema version.
        /// </summary>
        public static readonly string SchemaVersionPathName = "schema-version";

        /// <summary>
        /// The path name within the archive for the package metadata.
        /// </summary>
        public static readonly string ContentsPathName = "contents";

        /// <summary>
        /// The path name within the archive for the package process.
        /// </summary>
        public static readonly string ProcessPathName = "process";

        /// <summary>
        /// The path name within the archive for the package signatures.
        /// </summary>
        public static readonly string SignaturesPathName = "signatures";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the package contents.
        /// </summary>
        public Contents Contents { get; }

        /// <summary>
        /// Gets the package process.
        /// </summary>
        public Process Process { get; }

        /// <summary>
        /// Gets the package signatures.
        /// </summary>
        public Signatures Signatures { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackage"/> class.
        /// </summary>
        public BuildPackage()
            : this(new Contents(), new Process(), new Signatures())
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackage" /> class.
        /// </summary>
        /// <param name="contents">The package contents.</param>
        /// <param name="process">The package process.</param>
        /// <param name="signatures">The package signatures.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="contents"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="process"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="signatures"/> is <see langword="null"/>.</para>
        /// </exception>
        private BuildPackage(Contents contents, Process process, Signatures signatures)
        {
            // The private constructor rejects null parts, so Contents, Process and Signatures are
            // never null on any instance.
            Contents = contents ?? throw new ArgumentNullException(nameof(contents));
            Process = process ?? throw new ArgumentNullException(nameof(process));
            Signatures = signatures ?? throw new ArgumentNullException(nameof(signatures));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the default package serializer.
        /// </summary>
        /// <returns>
        /// An <see cref="IObjectSerializer" /> that represents the current default serializer for
        /// this version of the module.
        /// </returns>
        public static IObjectSerializer CreateDefaultSerializer()
        {
            // The serializer's FileExtension forms the metadata entry names, so a package must be
            // loaded with the same kind of serializer it was saved with, or the contents and
            // process entries will not be found.
            return new JsonObjectSerializer();
        }

        /// <summary>
        /// Loads a package.
        /// </summary>
        /// <param name="filePath">The path to the package to load.</param>
        /// <param name="invalidSignatureHandler">
        /// A function that will be called to determine what to do if the package signature is not valid.
        /// </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task{TResult}"/> that returns the loaded package.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="filePath"/> is <see langword="null"/>.</para>
        /// </exception>
        public static async Task<BuildPackage> LoadAsync(string filePath,
            Func<PackageSignatureState, bool> invalidSignatureHandler, CancellationToken cancellationToken = default)
        {
            // The file stream is closed when loading ends. This is possible because every file's
            // data has been copied out of the archive before the returned package exists.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return await LoadAsync(stream, invalidSignatureHandler, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads a package.
        /// </summary>
        /// <param name="stream">The stream to the package to load.</param>
        /// <param name="invalidSignatureHandler">
        /// A function that will be called to determine what to do if the package signature is not valid.
        /// </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task{TResult}"/> that returns the loaded package.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="stream"/> is <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="stream"/> cannot be read.</para>
        /// </exception>
        public static Task<BuildPackage> LoadAsync(Stream stream,
            Func<PackageSignatureState, bool> invalidSignatureHandler, CancellationToken cancellationToken = default)
        {
            return LoadAsync(stream, invalidSignatureHandler, CreateDefaultSerializer(), cancellationToken);
        }

        /// <summary>
        /// Loads a package.
        /// </summary>
        /// <param name="stream">The stream to the package to load.</param>
        /// <param name="invalidSignatureHandler">
        /// A function that will be called to determine what to do if the package signature is not valid.
        /// </param>
        /// <param name="serializer">
        /// The <see cref="IObjectSerializer"/> to use to serialize the package.
        /// </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task{TResult}"/> that returns the loaded package.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="stream"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="serializer"/> is <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="stream"/> cannot be read.</para>
        /// </exception>
        public static async Task<BuildPackage> LoadAsync(Stream stream,
            Func<PackageSignatureState, bool> invalidSignatureHandler, IObjectSerializer serializer,
            CancellationToken cancellationToken = default)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            string schemaVersionPath = SchemaVersionPathName;
            // Only the serialized entries carry the serializer's extension. The schema version is
            // a raw binary integer, so its entry name has no extension.
            string contentsPath = ContentsPathName + serializer.FileExtension;
            string processPath = ProcessPathName + serializer.FileExtension;
            string signaturesPath = SignaturesPathName + serializer.FileExtension;

            // The archive is opened with leaveOpen set to true, so disposing it leaves the
            // caller's stream open. The stream's owner must close it.
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                // The schema version entry is optional. A package without it is loaded as if its
                // version were acceptable.
                ZipArchiveEntry schemaVersionEntry = archive.GetEntry(schemaVersionPath);

                ZipArchiveEntry contentsEntry = archive.GetEntry(contentsPath)
                    ?? throw new BuildPackageException(contentsPath + " not found.");

                ZipArchiveEntry processEntry = archive.GetEntry(processPath)
                    ?? throw new BuildPackageException(processPath + " not found.");

                // The signatures entry is optional. A missing entry is passed to
                // invalidSignatureHandler as Unsigned below.
                ZipArchiveEntry signaturesEntry = archive.GetEntry(signaturesPath);
                Signatures actualSignatures = new Signatures();

                int? providedSchemaVersion = null;

                if (schemaVersionEntry != null)
                {
                    using (Stream entryStream = schemaVersionEntry.Open())
                    using (BinaryReader reader = new BinaryReader(entryStream))
                    {
                        // This reads four little-endian bytes, the format BinaryWriter.Write(int)
                        // produces in SaveAsync. An entry shorter than four bytes throws
                        // EndOfStreamException.
                        providedSchemaVersion = reader.ReadInt32();
                    }
                }

                // This is a lifted comparison: a null version compares false and passes. With
                // CurrentSchemaVersion at 1, a stored 2 is rejected, while 0 or 1 loads.
                if (providedSchemaVersion > CurrentSchemaVersion)
                {
                    throw new BuildPackageException("The package is a newer format that is not supported by this version of the software.");
                }

                Contents contents;

                using (Stream entryStream = contentsEntry.Open())
                {
                    // The raw serialized text is kept so it can be compared with the stored
                    // signature text.
                    contents = serializer.Deserialize<Contents>(entryStream, out string raw);
                    actualSignatures.Contents = raw;
                }

                Process process;

                // A SerializationStepNotFoundException wrapped by the serializer is rethrown on
                // its own, so callers can catch that type directly. Any other failure propagates
                // as thrown.
                try
                {
                    using (Stream entryStream = processEntry.Open())
                    {
                        process = serializer.Deserialize<Process>(entryStream, out string raw);
                        actualSignatures.Process = raw;
                    }
                }
                catch (Exception exception)
                when (exception.InnerException is SerializationStepNotFoundException innerException)
                {
                    throw innerException;
                }

                Signatures providedSignatures;

                if (signaturesEntry != null)
                {
                    using (Stream entryStream = signaturesEntry.Open())
                    {
                        providedSignatures = serializer.Deserialize<Signatures>(entryStream, out _);
                    }

                    // invalidSignatureHandler is only invoked when the signature is missing or
                    // does not match. A valid signed package never calls it.
                    if (!await BuildPackageValidator.CheckSignatureAsync(providedSignatures, actualSignatures, contents,
                        archive, serializer, cancellationToken).ConfigureAwait(false))
                    {
                        // If the handler returns true, loading continues with the mismatched
                        // signatures as provided.
                        if (!invalidSignatureHandler(PackageSignatureState.Invalid))
                        {
                            throw new BuildPackageException("The package contents do not match its signature.");
                        }
                    }
                }
                else if (!invalidSignatureHandler(PackageSignatureState.Unsigned))
                {
                    throw new BuildPackageException("The package has not been signed by Globex.");
                }
                else
                {
                    // An unsigned package accepted by the handler gets empty signatures, so the
                    // Signatures property is still non-null.
                    providedSignatures = new Signatures();
                }

                // File data is copied only after the signature decision, so a rejected package
                // never writes to the files' streams. Every listed file must exist in the archive.
                foreach (Models.File file in contents.Files)
                {
                    ZipArchiveEntry entry = archive.GetEntry(file.Name)
                        ?? throw new BuildPackageException($"The package is missing the file '{file.Name}'.");

                    using (Stream entryStream = entry.Open())
                    using (Stream fileStream = file.Open())
                    {
                        await entryStream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
                    }
                }

                // The package keeps the signatures read from the archive, not the ones computed
                // while reading.
                return new BuildPackage(contents, process, providedSignatures);
            }
        }

        /// <summary>
        /// Saves the build package.
        /// </summary>
        /// <param name="filePath">The path to save the build package.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous save operation.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="filePath"/> is <see langword="null"/>.</para>
        /// </exception>
        public async Task SaveAsync(string filePath, CancellationToken cancellationToken = default)
        {
            // FileMode.Create truncates any existing file at this path.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                await SaveAsync(stream, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the build package.
        /// </summary>
        /// <param name="stream">The stream to save the build package to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous save operation.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="stream"/> is <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="stream"/> cannot be written.</para>
        /// </exception>
        public Task SaveAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            return SaveAsync(stream, CreateDefaultSerializer(), cancellationToken);
        }

        /// <summary>
        /// Saves the build package.
        /// </summary>
        /// <param name="stream">The stream to save the build package to.</param>
        /// <param name="serializer">
        /// The <see cref="IObjectSerializer"/> to use to serialize the package.
        /// </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous save operation.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="stream"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="serializer"/> is <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="stream"/> cannot be written.</para>
        /// </exception>
        public async Task SaveAsync(Stream stream, IObjectSerializer serializer,
            CancellationToken cancellationToken = default)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            string schemaVersionPath = SchemaVersionPathName;
            string contentsPath = ContentsPathName + serializer.FileExtension;
            string processPath = ProcessPathName + serializer.FileExtension;
            string signaturesPath = SignaturesPathName + serializer.FileExtension;

            // leaveOpen is true, so the caller's stream stays open. Disposing the archive at the
            // end of this block writes the central directory.
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // The timestamp is set before the process is serialized, so it is written out and
                // included in the recorded process text. It changes this instance even if saving
                // later fails.
                Process.ModifiedDate = DateTimeOffset.Now;

                ZipArchiveEntry schemaVersionEntry = archive.CreateEntry(schemaVersionPath,
                    CompressionLevel.Fastest);

                using (Stream entryStream = schemaVersionEntry.Open())
                using (BinaryWriter writer = new BinaryWriter(entryStream))
                {
                    // This writes a four-byte Int32, matching ReadInt32 in LoadAsync.
                    writer.Write(CurrentSchemaVersion);
                }

                ZipArchiveEntry contentsEntry = archive.CreateEntry(contentsPath, CompressionLevel.Fastest);

                using (Stream entryStream = contentsEntry.Open())
                {
                    serializer.Serialize(entryStream, Contents, out string raw);
                    // The signature text is recorded from the same serialization that is written
                    // to the entry. Loading produces this same raw text for comparison.
                    Signatures.Contents = raw;
                }

                ZipArchiveEntry processEntry = archive.CreateEntry(processPath, CompressionLevel.Fastest);

                using (Stream entryStream = processEntry.Open())
                {
                    serializer.Serialize(entryStream, Process, out string raw);
                    Signatures.Process = raw;
                }

                // The signatures entry must be written after the contents and process entries,
                // because it serializes the text recorded from them.
                ZipArchiveEntry signaturesEntry = archive.CreateEntry(signaturesPath, CompressionLevel.Fastest);

                using (Stream entryStream = signaturesEntry.Open())
                {
                    serializer.Serialize(entryStream, Signatures, out _);
                }

                foreach (Models.File file in Contents.Files)
                {
                    // File data uses Optimal compression, while the small metadata entries use
                    // Fastest.
                    ZipArchiveEntry entry = archive.CreateEntry(file.Name, CompressionLevel.Optimal);

                    using (Stream entryStream = entry.Open())
                    using (Stream fileStream = file.Open())
                    {
                        await fileStream.CopyToAsync(entryStream, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Releases all opened files and frees all resources.
        /// </summary>
        public void Dispose()
        {
            // Only Contents holds disposable resources here.
            Contents.Dispose();
        }

        #endregion
    }
}
