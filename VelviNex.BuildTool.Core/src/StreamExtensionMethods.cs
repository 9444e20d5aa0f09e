namespace VelviNex.BuildTool.Core
{
	using System;

	public static class StreamExtensionMethods
	{
		public static bool ContainsNonPrintableCharacters(this System.IO.Stream stream)
		{
			// Reading starts at the current position, and the finally block restores it even on an
			// early return, so the stream must be seekable.
			long position = stream.Position;
			try
			{
				// leaveOpen is true so disposing the reader keeps the caller's stream open. A byte
				// order mark overrides the given encoding.
				using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.Default, true, 1024, true))
				{
					Char[] buffer = new Char[1024];
					Int32 count;
					while ((count = reader.ReadBlock(buffer, 0, buffer.Length)) > 0)
					{
						for (Int32 i = 0; i < count; i++)
						{
							if (!Conversion.IsPrintable(buffer[i]))
							{
								return true;
							}
						}
					}
				}

				return false;
			}
			finally
			{
				stream.Position = position;
			}
		}

		public static async System.Threading.Tasks.Task<bool> ContainsNonPrintableCharactersAsync(this System.IO.Stream stream,
			System.Threading.CancellationToken cancellationToken = default)
		{
			long startPosition = stream.Position;
			try
			{
				using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
				{
					var buffer = new Memory<Char>(new Char[1024]);
					Int32 count;
					while ((count = await reader.ReadBlockAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
					{
						for (Int32 i = 0; i < count; ++i)
						{
							if (!Conversion.IsPrintable(buffer.Span[i]))
							{
								return true;
							}
						}
					}
				}

				return false;
			}
			finally
			{
				// A non-seekable stream is tolerated here but is left consumed.
				if (stream.CanSeek)
				{
					stream.Position = startPosition;
				}
			}
		}

		/// <summary>
		/// Reads all characters from the current TextReader object and returns them as one string.
		/// </summary>
		/// <param name="reader">The text reader to read from.</param>
		/// <param name="cancellationToken">A token to cancel the operation.</param>
		/// <returns>
		/// A string that contains all characters from the current TextReader object, or an empty
        /// string if no characters are currently available.
		/// </returns>
		public static async System.Threading.Tasks.Task<string> ReadToEndAsync(this System.IO.TextReader reader,
			System.Threading.CancellationToken cancellationToken = default)
		{
			var text = new System.Text.StringBuilder();

			var buffer = new Memory<Char>(new Char[1024]);
			Int32 count;
			while ((count = await reader.ReadBlockAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
			{
				text.Append(buffer.ToArray(), 0, count);
				// Cancellation is also checked between blocks, so it is observed even if the
				// reader ignores the token.
				cancellationToken.ThrowIfCancellationRequested();
			}

			return text.ToString();
		}

	}
}
