using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VelviNex.BuildTool.Core.Serialization
{
    /// <summary>
    /// Provides a reader for comma-separated value streams.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private static readonly Encoding DefaultEncoding;

        private readonly StringBuilder _buffer = new StringBuilder();

        /// <summary>
        /// One-character pushback for IsAtNewLine. When set, it is returned before anything from
        /// Reader.
        /// </summary>
        private int? _readNext;

        /// <summary>
        /// Set when the last field ended at a field delimiter, so one more field follows it.
        /// </summary>
        private bool _afterDelimiter;

        /// <summary>
        /// Gets the field delimiter used by this instance.
        /// </summary>
        public char FieldDelimiter { get; }

        /// <summary>
        /// Gets the line delimiter used by this instance.
        /// </summary>
        public string LineDelimiter { get; }

        /// <summary>
        /// Gets the quote character used by this instance.
        /// </summary>
        public char QuoteCharacter { get; }

        /// <summary>
        /// Gets the underlying <see cref="TextReader">reader</see>.
        /// </summary>
        public TextReader Reader { get; }

        static CsvReader()
        {
            // .NET has only a few encodings built in, so the code-page provider must be registered
            // before code page 1252 can be fetched.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // For stream input this applies only when no byte order mark is found; StreamReader is
            // told to detect one.
            DefaultEncoding = Encoding.GetEncoding(1252);
        }

        /// <summary>
        /// Creates a new instance from a stream.
        /// </summary>
        /// <param name="stream">The data stream to read from.</param>
        /// <param name="fieldDelimiter">The field delimiter (defaults to comma).</param>
        /// <param name="lineDelimiter">The record delimiter (defaults to \r\n).</param>
        /// <param name="quoteCharacter">The quote character (defaults to quotation mark).</param>
        public CsvReader(Stream stream, char fieldDelimiter = ',', string lineDelimiter = "\r\n", char quoteCharacter = '\"')
            : this(new StreamReader(stream, DefaultEncoding, true), fieldDelimiter, lineDelimiter, quoteCharacter)
        {
        }

        /// <summary>
        /// Creates a new instance from a <see cref="TextReader"/>.
        /// </summary>
        /// <param name="reader">The text source to read from.</param>
        /// <param name="fieldDelimiter">The field delimiter (defaults to comma).</param>
        /// <param name="lineDelimiter">The record delimiter (defaults to \r\n).</param>
        /// <param name="quoteCharacter">The quote character (defaults to quotation mark).</param>
        public CsvReader(TextReader reader, char fieldDelimiter = ',', string lineDelimiter = "\r\n", char quoteCharacter = '\"')
        {
            Reader = reader ?? throw new ArgumentNullException(nameof(reader));
            FieldDelimiter = fieldDelimiter;
            LineDelimiter = lineDelimiter;
            QuoteCharacter = quoteCharacter;
        }

        /// <summary>
        /// Reads the next record from the stream.
        /// </summary>
        /// <returns>An array of values when there are more records to read; otherwise, <c>null</c>.</returns>
        public IReadOnlyList<string> Read()
        {
            // At end of input there is no record. A blank line yields an empty list, which
            // ParseDataSet takes as a table break.
            if (PeekNext() < 0)
            {
                return null;
            }

            var values = new List<string>();
            string value;
            // ReadField returns null once it consumes the line delimiter or reaches the end. So
            // "a,b\r\n" gives [a, b], and a trailing delimiter as in "a,\r\n" gives [a, ""].
            while ((value = ReadField()) != null)
            {
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Peeks the next character in the stream.
        /// </summary>
        /// <returns>the next character (as an integer), or -1 if there are no more characters.</returns>
        private int PeekNext()
        {
            return _readNext ?? Reader.Peek();
        }

        /// <summary>
        /// Reads the next character from the stream.
        /// </summary>
        private int ReadNext()
        {
            var c = _readNext ?? Reader.Read();
            _readNext = null;
            return c;
        }

        /// <summary>
        /// Returns a value indicating whether the next sequence of characters are the line delimiter.
        /// </summary>
        private bool IsAtNewLine()
        {
            if (PeekNext() != LineDelimiter[0])
            {
                return false;
            }

            // Only one character can be pushed back, so the delimiter is matched on its first two
            // characters. The peeked character is restored, so nothing is consumed.
            var start = ReadNext();
            var result = LineDelimiter.Length == 1 || PeekNext() == LineDelimiter[1];
            _readNext = start;
            return result;
        }

        /// <summary>
        /// Reads the stream into the buffer while a specified condition is true.
        /// </summary>
        /// <param name="endChar">The character at which the reading stops.</param>
        /// <param name="stopAtNewLine">If <c>true</c>, stop reading at a new line sequence.</param>
        private void ReadTo(char endChar, bool stopAtNewLine)
        {
            // Stops at endChar, at end of input, or at the line delimiter when asked. A quoted
            // field with no closing quote runs to the end of input. Plain fields keep trailing
            // spaces.
            while (PeekNext() != endChar && PeekNext() >= 0)
            {
                if (stopAtNewLine && IsAtNewLine())
                {
                    break;
                }

                _buffer.Append((char)ReadNext());
            }
        }

        /// <summary>
        /// Skips the next delimiter and trailing white spaces.
        /// </summary>
        private void SkipDelimiter()
        {
            // Skips whitespace after a field, as after the closing quote in "a" ,b. A whitespace
            // field delimiter such as tab is not skipped, and a line delimiter made of whitespace
            // is left for the next ReadField. At end of input, (char)-1 is not whitespace, so the
            // loop ends.
            while (char.IsWhiteSpace((char)PeekNext()) && PeekNext() != FieldDelimiter)
            {
                if (IsAtNewLine())
                {
                    break;
                }

                ReadNext();
            }

            _afterDelimiter = PeekNext() == FieldDelimiter;
            if (_afterDelimiter)
            {
                ReadNext();
            }
        }

        /// <summary>
        /// Reads the next field.
        /// </summary>
        private string ReadField()
        {
            // A field delimiter at the end of the line or input is followed by an empty field.
            if (_afterDelimiter && (PeekNext() < 0 || IsAtNewLine()))
            {
                _afterDelimiter = false;
                return string.Empty;
            }

            if (PeekNext() < 0)
            {
                return null;
            }

            if (IsAtNewLine())
            {
                // Consumes the whole line delimiter so the next Read starts on the following
                // record.
                for (var i = 0; i < LineDelimiter.Length; ++i)
                {
                    ReadNext();
                }

                return null;
            }

            // The buffer is shared by all fields and cleared for each one.
            _buffer.Length = 0;

            var nextChar = (char)PeekNext();

            // An empty field goes straight to the delimiter.
            if (nextChar != FieldDelimiter)
            {
                // This is quoted.
                if (nextChar == QuoteCharacter)
                {
                    ReadNext();

                    ReadTo(QuoteCharacter, false);
                    ReadNext();

                    // A doubled quote yields one quote. For "a""b", ReadTo reads a and the first
                    // quote is dropped. The second quote is kept, then b is read, giving a"b.
                    while (PeekNext() == QuoteCharacter)
                    {
                        _buffer.Append((char)ReadNext());
                        ReadTo(QuoteCharacter, false);
                        ReadNext();
                    }
                }
                else
                {
                    // This is a plain field.
                    ReadTo(FieldDelimiter, true);
                }
            }

            SkipDelimiter();
            return _buffer.ToString();
        }

        /// <summary>
        /// Releases any resources held by this instance.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is being called as a result of the <see cref="IDisposable.Dispose">Dispose</see> method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reader is disposed even when the caller passed it in. For stream input,
                // disposing the StreamReader also closes the stream.
                Reader.Dispose();
            }
        }

        /// <summary>
        /// Releases any resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Parses a standard CSV string.
        /// </summary>
        /// <param name="text">The CSV string.</param>
        /// <returns>A list that contains lists of string values.</returns>
        public static IReadOnlyList<IReadOnlyList<string>> Parse(string text, char fieldDelimiter = ',', string lineDelimiter = "\r\n", char quoteCharacter = '\"')
        {
            var records = new List<IReadOnlyList<string>>();
            using (var textReader = new StringReader(text))
            using (var csvReader = new CsvReader(textReader, fieldDelimiter, lineDelimiter, quoteCharacter))
            {
                IReadOnlyList<string> values;
                while ((values = csvReader.Read()) != null)
                {
                    records.Add(values);
                }
            }

            return records;
        }

        /// <summary>
        /// Parses a standard CSV string and appends it into a <see cref="DataSet"/>.
        /// </summary>
        public static DataSet ParseDataSet(string text, char fieldDelimiter = ',', string lineDelimiter = "\r\n", char quoteCharacter = '\"')
        {
            // The invariant locale keeps table behaviour independent of the machine culture.
            var dataSet = new DataSet
            {
                Locale = CultureInfo.InvariantCulture
            };

            DataTable table = null;
            using (var textReader = new StringReader(text))
            using (var csvReader = new CsvReader(textReader, fieldDelimiter, lineDelimiter, quoteCharacter))
            {
                IReadOnlyList<string> values;
                while ((values = csvReader.Read()) != null)
                {
                    // Each table's column count is fixed by its first record. A longer record
                    // later in the same table makes Rows.Add throw; a shorter one leaves the
                    // remaining columns DBNull.
                    if (table == null && values.Count > 0)
                    {
                        table = dataSet.Tables.Add();
                        for (var i = 0; i < values.Count; ++i)
                        {
                            table.Columns.Add();
                        }
                    }

                    if (values.Count == 0)
                    {
                        // A blank line ends the current table, and the next record starts a new
                        // one.
                        table = null;
                    }
                    else
                    {
                        table.Rows.Add(values.ToArray<object>());
                    }
                }
            }

            return dataSet;
        }
    }
}
