using System;
using System.IO;
using System.Security.Cryptography;

namespace VelviNex.BuildTool.Core.Serialization
{
    /// <summary>
    /// Implements a stream wrapper that calculates an <see cref="IncrementalHash">incremental hash</see> as data gets passed in and out of the stream.
    /// </summary>
    public sealed class HashStream : Stream
    {
        /// <summary>
        /// Gets the underlying stream.
        /// </summary>
        public Stream BaseStream { get; }

        /// <summary>
        /// Gets the <see cref="FileAccess">mode</see> with which the stream is to be intercepted by the hasher.
        /// </summary>
        public FileAccess InterceptMode { get; }

        /// <summary>
        /// Gets the incremental hash.
        /// </summary>
        public IncrementalHash Hash { get; }

        /// <summary>
        /// Gets a value that indicates whether the current stream supports reading.
        /// </summary>
        public override bool CanRead => BaseStream.CanRead;

        /// <summary>
        /// Gets a value that indicates whether the current stream supports seeking.
        /// </summary>
        public override bool CanSeek => BaseStream.CanSeek;

        /// <summary>
        /// Gets a value that indicates whether the current stream supports writing.
        /// </summary>
        public override bool CanWrite => BaseStream.CanWrite;

        /// <summary>
        /// Gets the length of the underlying stream, in bytes.
        /// </summary>
        public override long Length => BaseStream.Length;

        /// <summary>
        /// Sets or gets the current position of the stream.
        /// </summary>
        public override long Position { get => BaseStream.Position; set => BaseStream.Position = value; }

        /// <summary>
        /// Creates a new instance of a hash stream.
        /// </summary>
        /// <param name="innerStream">The stream to be wrapped.</param>
        /// <param name="hash">The hash object to use when disposing the checksum.</param>
        /// <param name="interceptMode">Indicates whether the stream is being intercepted on the way out (to a tape or file) or on the way in (from a tape or file).</param>
        public HashStream(Stream innerStream, IncrementalHash hash, FileAccess interceptMode = FileAccess.ReadWrite)
        {
            BaseStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
            Hash = hash ?? throw new ArgumentNullException(nameof(hash));
            // Read includes bytes on the way in and Write on the way out. The default ReadWrite
            // hashes both directions.
            InterceptMode = interceptMode;
        }

        /// <summary>
        /// Flushes the stream.
        /// </summary>
        public override void Flush()
        {
            BaseStream.Flush();
        }

        /// <summary>
        /// Forwards the <see cref="Stream.Seek">seek operation</see> to the base stream.
        /// </summary>
        /// <param name="offset">The byte offset to seek to.</param>
        /// <param name="origin">The seek origin.</param>
        /// <returns>The position in the stream (in bytes).</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Seeking does not touch the hash. Bytes read again after a seek are hashed twice, and
            // skipped bytes are never hashed.
            return BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// Forwards the <see cref="Stream.SetLength(long)">set length operation</see> to the base stream.
        /// </summary>
        /// <param name="value">The new length of the stream.</param>
        public override void SetLength(long value)
        {
            BaseStream.SetLength(value);
        }

        /// <summary>
        /// Reads a block of bytes from the stream.
        /// </summary>
        /// <param name="buffer">The target buffer.</param>
        /// <param name="offset">The offset in the target buffer.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The number of actual bytes read from the stream.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Only the bytes actually returned are hashed, so a short read adds readBytes, not
            // count. The base Stream's span and async overloads route through this method, so they
            // are hashed too.
            var readBytes = BaseStream.Read(buffer, offset, count);

            if (readBytes != 0 && (InterceptMode & FileAccess.Read) != 0)
            {
                Hash.AppendData(buffer, offset, readBytes);
            }

            return readBytes;
        }

        /// <summary>
        /// Writes data to the underlying stream.
        /// </summary>
        /// <param name="buffer">The buffer with the data to write.</param>
        /// <param name="offset">The offset in source buffer where the write operation starts.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The hash is updated after the base write, so a write that throws adds nothing to it.
            BaseStream.Write(buffer, offset, count);

            if (count != 0 && (InterceptMode & FileAccess.Write) != 0)
            {
                Hash.AppendData(buffer, offset, count);
            }
        }

        /// <summary>
        /// Releases any resources held by the stream.
        /// </summary>
        /// <param name="disposing">Indicates whether the call to Dispose comes from within (rather than from the finalizer).</param>
        protected override void Dispose(bool disposing)
        {
            // The wrapped stream is left open for its owner, as the serializers promise. The hash
            // is not disposed either; its creator disposes it.
            base.Dispose(disposing);
        }
    }
}
