/*
 * Holds bytes in one growable in-memory array that any number of stream views read and write. Each
 * view from Open keeps its own position but shares the length and contents. Every access to the
 * array or the length takes the owner's lock. Dispose empties the buffer, after which existing
 * views read nothing until something is written again.
 */
using System;
using System.IO;

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// One in-memory buffer that can be opened many times, each opened stream with its own
    /// position starting at zero.
    /// </summary>
    public sealed class SharedStream : IDisposable
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Capacity can exceed _length; only the first _length bytes are data.
        /// </summary>
        private byte[] _buffer = Array.Empty<byte>();
        private long _length;

        /// <summary>
        /// Gets the length of the data, in bytes.
        /// </summary>
        public long Length
        {
            get { lock (_lock) return _length; }
        }

        /// <summary>
        /// Opens an independent stream over the buffer, positioned at its start.
        /// </summary>
        /// <param name="readOnly">Whether the opened stream refuses writes.</param>
        public Stream Open(bool readOnly)
        {
            return new View(this, !readOnly);
        }

        /// <summary>
        /// Releases the buffer.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _buffer = Array.Empty<byte>();
                _length = 0;
            }
        }

        private void SetLength(long length)
        {
            lock (_lock)
            {
                // Capacity only grows, doubling when doubling is larger: a 10-byte buffer asked
                // for 12 grows to 20, and asked for 25 grows to 25. Shrinking only lowers _length.
                if (length > _buffer.Length)
                {
                    Array.Resize(ref _buffer, (int)Math.Max(length, _buffer.Length * 2L));
                }

                // Bytes left from before a truncation read as zero once the data grows again.
                if (length > _length)
                {
                    Array.Clear(_buffer, (int)_length, (int)(length - _length));
                }
                _length = length;
            }
        }

        private sealed class View : Stream
        {
            private readonly SharedStream _owner;
            private readonly bool _canWrite;
            /// <summary>
            /// Each view has its own position, which may lie past the end of the data.
            /// </summary>
            private long _position;

            public View(SharedStream owner, bool canWrite)
            {
                _owner = owner;
                _canWrite = canWrite;
            }

            public override bool CanRead => true;

            public override bool CanSeek => true;

            public override bool CanWrite => _canWrite;

            public override long Length => _owner.Length;

            public override long Position
            {
                get => _position;
                set => _position = value >= 0 ? value : throw new ArgumentOutOfRangeException(nameof(value));
            }

            /// <summary>
            /// Writes go straight into the shared array, so there is nothing to flush.
            /// </summary>
            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                lock (_owner._lock)
                {
                    // Clamped at zero: with length 10 and position 8, asking for 5 reads 2, and
                    // any position at or past 10 reads 0.
                    int read = (int)Math.Max(0, Math.Min(count, _owner._length - _position));
                    Array.Copy(_owner._buffer, _position, buffer, offset, read);
                    _position += read;
                    return read;
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!_canWrite)
                {
                    throw new NotSupportedException("The stream is read-only.");
                }

                lock (_owner._lock)
                {
                    // Writing past the end extends the data first. SetLength takes the same lock
                    // again, which Monitor allows, and any gap before _position reads as zero.
                    if (_position + count > _owner._length)
                    {
                        _owner.SetLength(_position + count);
                    }
                    Array.Copy(buffer, offset, _owner._buffer, _position, count);
                    _position += count;
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                // SeekOrigin.End is measured from the shared length at this moment. A result below
                // zero is rejected by the Position setter.
                Position = origin switch
                {
                    SeekOrigin.Begin => offset,
                    SeekOrigin.Current => _position + offset,
                    _ => _owner.Length + offset
                };
                return _position;
            }

            public override void SetLength(long value)
            {
                if (!_canWrite)
                {
                    throw new NotSupportedException("The stream is read-only.");
                }
                // Changes the shared length for every view, not only this one.
                _owner.SetLength(value);
            }
        }
    }
}
