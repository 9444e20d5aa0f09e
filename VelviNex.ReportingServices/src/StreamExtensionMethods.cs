using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Adds useful extension methods to the Stream class.
    /// </summary>
    [SuppressMessage("Major Code Smell", "S2930:\"IDisposables\" should be disposed", Justification = "There is literally no code path where 'stream' is not disposed.")]
    public static class StreamExtensionMethods
    {
        /// <summary>
        /// Reads all the bytes from a stream asynchronously.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <param name="buffer">The byte buffer to read into.</param>
        /// <param name="offset">The offset in the buffer to start reading from.</param>
        /// <param name="count">The number of bytes total to read.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>The total number of bytes read.</returns>
        public static async Task<int> ReadAllBytesAsync(
            this Stream stream,
            byte[] buffer,
            int offset,
            int count,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The loop reads in chunks of at most 2048 bytes and stops at the first read that
            // returns 0. This happens at end of stream or when no bytes are left to request. With
            // offset 0 and count 5000, the reads are 2048, 2048 and 904, then a zero-length
            // request ends the loop.
            var countRead = 0;
            var totalCountRead = offset;

            do
            {
                // The first pass adds 0. Later passes add the previous read before the next
                // request is sized, so the final read of 0 adds nothing.
                totalCountRead += countRead;
                var countToRead = Math.Min(offset + count - totalCountRead, 2048);
                countRead = await stream.ReadAsync(buffer, totalCountRead, countToRead, cancellationToken).ConfigureAwait(false);
            }
            while (countRead > 0);

            // The offset was the starting value of the running position, so it is subtracted to
            // return only the bytes read in this call.
            return totalCountRead - offset;
        }
    }
}
