using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a file, used as an output in the packaging process.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class File : BaseObject, IDisposable
    {
        /// <summary>
        /// Created on first Open, so a file that was never written or opened has no data stream.
        /// </summary>
        private SharedStream _stream;

        /// <summary>
        /// The name of the file, relative to the extraction location.
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// The CRC32 check value reported by the upload process.
        /// </summary>
        [DataMember(Order = 2)]
        public uint Crc32 { get; set; }

        /// <summary>
        /// Gets the size of the file data, in bytes.
        /// </summary>
        public long GetSize()
        {
            // Zero while no data stream exists.
            return _stream?.Length ?? 0L;
        }

        /// <summary>
        /// Gets a stream that points to the file data in memory.
        /// </summary>
        /// <remarks>
        /// The stream may be read from the beginning and is location-independent.
        /// </remarks>
        public Stream Open()
        {
            return (_stream ?? (_stream = new SharedStream())).Open(false);
        }

        /// <summary>
        /// Writes data into the <see cref="File"/>.
        /// </summary>
        /// <param name="data">The data to write into the file.</param>
        /// <param name="cancellationToken">A token that is monitored to terminate the process.</param>
        public async Task SetDataAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            using (var stream = Open())
            {
                await stream.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
                // Truncates to the new data, so writing 4 bytes over 10 old ones leaves a length
                // of 4.
                stream.SetLength(data.Length);
            }

            // Computed from the input after the write completes. If the write throws, Crc32 keeps
            // its old value.
            Crc32 = VelviNex.BuildTool.Core.Crc32.Calculate(data);
        }

        /// <summary>
        /// Writes data into the <see cref="File"/>.
        /// </summary>
        /// <param name="data">The data to write into the file.</param>
        /// <param name="cancellationToken">A token that is monitored to terminate the process.</param>
        public async Task SetDataAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
        {
            using (var stream = Open())
            {
                await stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
                stream.SetLength(data.Length);
            }

            Crc32 = VelviNex.BuildTool.Core.Crc32.Calculate(data.Span);
        }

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
                // Only the data is released; Name and Crc32 remain.
                _stream?.Dispose();
            }
        }

        /// <summary>
        /// Creates a new instance of this class initialized with the specified data.
        /// </summary>
        public static async Task<File> CreateAsync(string name, byte[] data, CancellationToken cancellationToken = default)
        {
            var file = new File
            {
                Name = name
            };

            await file.SetDataAsync(data, cancellationToken).ConfigureAwait(false);
            return file;
        }

        /// <summary>
        /// Creates a new instance of this class initialized with the specified data.
        /// </summary>
        public static async Task<File> CreateAsync(string name, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
        {
            var file = new File
            {
                Name = name
            };

            await file.SetDataAsync(data, cancellationToken).ConfigureAwait(false);
            return file;
        }

        /// <summary>
        /// Creates a new instance of this class initialized with the content of the specified file path.
        /// </summary>
        public static async Task<File> CreateAsync(string name, string path, CancellationToken cancellationToken = default)
        {
            // The source file is closed once its content has been copied.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return await CreateAsync(name, stream, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates a new instance of this class initialized with the content of the specified stream.
        /// </summary>
        public static async Task<File> CreateAsync(string name, Stream stream, CancellationToken cancellationToken = default)
        {
            var file = new File
            {
                Name = name
            };

            using (var fileStream = file.Open())
            {
                // Copies from the source's current position to its end.
                await stream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
                // Rewinds the copy so the CRC covers all of it; otherwise it would see only the
                // empty remainder.
                fileStream.Position = 0L;
                file.Crc32 = await VelviNex.BuildTool.Core.Crc32.CalculateAsync(fileStream, cancellationToken).ConfigureAwait(false);
            }

            return file;
        }
    }
}
