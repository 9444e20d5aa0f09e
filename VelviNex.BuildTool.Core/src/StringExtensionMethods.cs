namespace VelviNex.BuildTool.Core
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;

	public static class StringExtensionMethods
	{
		/// <summary>
		/// Determines whether a path includes a root (drive or volume)
		/// <para>Returns <see langword="true"/> if the specified path is fully qualified for the current platform; otherwise, <see langword="false" />.
		/// <para>If the path is empty, returns <see langword="false"/></para>
		/// </para>
		/// </summary>
		public static bool IsFullyQualifiedPath(this string path)
		{
			// Path.IsPathFullyQualified throws on null rather than returning false.
			return Path.IsPathFullyQualified(path);
		}

		/// <summary>
		/// Determines whether a path appears to be a directory.
		/// </summary>
		/// <returns><see langword="true"/> if the path ends in either DirectorySeparatorChar or AltDirectorySeparatorChar; otherwise, <see langword="false"/></returns>
		public static bool IsDirectoryPath(this string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return false;
			}

			var lastCharacter = path[path.Length - 1];
			return lastCharacter == Path.DirectorySeparatorChar
				|| lastCharacter == Path.AltDirectorySeparatorChar;
		}

		public static string MakeUniquePath(this String path)
		{
			// Only an existing file triggers renaming. Numbering starts at 2, so "report.xlsx"
			// becomes "report (2).xlsx", then "report (3).xlsx", skipping names taken by files or
			// directories.
			if (File.Exists(path))
			{
				String folderName = Path.GetDirectoryName(path);
				String fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
				String fileExtension = Path.GetExtension(path);
				Int32 i = 1;
				while (File.Exists(path) || Directory.Exists(path))
				{
					path = Path.Combine(folderName, fileNameWithoutExtension + " (" + (++i).ToString(CultureInfo.InvariantCulture) + ")" + fileExtension);
				}
			}

			return path;
		}

		/// <summary>
		/// Replaces text at the specified start position with a replacement of the specified length.
		/// </summary>
		/// <param name="value">The string to operate on.</param>
		/// <param name="from">The starting position of the segment to replace.</param>
		/// <param name="length">The length of the segment to replace.</param>
		/// <param name="with">The replacement string.</param>
		/// <returns>The string with the specified substring replaced with the specified replacement.</returns>
		public static string Replace(this String value, Int32 from, Int32 length, String with)
		{
			// from may be at most the string length, where a zero-length segment is an insert.
			// Example: "abcdef".Replace(1, 2, "X") gives "aXdef".
			if (from > value.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(from), from, "The specified from position exceeds the length of the string.");
			}

			if (from + length > value.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(length), length, "The specified length would exceed the length of the string.");
			}

			return String.Concat(value.AsSpan(0, from), with, value.AsSpan(from + length));
		}

		/// <summary>
		/// Single quotes are doubled and an N'' literal keeps Unicode text, so O'Neil gives
		/// N'O''Neil'. Blank becomes NULL only with treatBlankAsNull.
		/// </summary>
		public static string QuoteSqlValue(this string value, bool treatBlankAsNull = false) =>
             value is null || (treatBlankAsNull && value.Length == 0)
                 ? "NULL"
                 : "N'" + value.Replace("'", "''") + "'";

		/// <summary>
		/// Closing brackets are doubled, so a]b becomes [a]]b].
		/// </summary>
		public static string QuoteSqlAlias(this string alias) => "[" + alias.Replace("]", "]]") + "]";

		/// <summary>
		/// Parses a type syntax string into a SqlDbType and a length or precision and scale.
		/// </summary>
		/// <param name="typeSyntax">A type syntax string that contains a type name followed by any length or precision enclosed in parentheses.</param>
		/// <returns>
		/// A tuple containing the base SqlDbType and either the length or precision and scale.
		/// If there was no length, precision or scale, the tuple will contain nulls.
		/// If only both precision and scale were specified, those will be contained in the tuple and the length will be null.
		/// If only the length was specified then both precision and scale will be null.
		/// </returns>
		/// <exception cref="InvalidOperationException">type syntax does not begin with a valid SqlDbType.</exception>
        public static (SqlDbType type, int? length, byte? precision, byte? scale) ParseSqlType(this string typeSyntax)
		{
			int? length = null;
			byte? precision = null;
			byte? scale = null;
			int openParenthesis = typeSyntax.IndexOf('(');
            // A parenthesis at index 0 is not read as parameters. Everything from "(" on is cut
            // from the type name. "nvarchar(50)" yields length 50, "decimal(18,2)" yields
            // precision 18 and scale 2, and three or more values are dropped.
            if (openParenthesis > 0)
            {
                int closeParenthesis = typeSyntax.IndexOf(')', openParenthesis);
                if (closeParenthesis > openParenthesis)
                {
                    var sizeArguments = typeSyntax.Substring(openParenthesis + 1, closeParenthesis - openParenthesis - 1)
                        .Split(',');
                    typeSyntax = typeSyntax.Remove(openParenthesis);
                    if (sizeArguments.Length == 1)
                    {
                        length = Conversion.ToInt32(sizeArguments[0]);
                    }
                    else if (sizeArguments.Length == 2)
                    {
                        precision = Conversion.To<byte>(sizeArguments[0], 0);
                        scale = Conversion.To<byte>(sizeArguments[1], 0);
                    }
                }
            }

			SqlDbType? type = Conversion.To<SqlDbType?>(typeSyntax, null);
            if (type is null)
            {
                throw new InvalidOperationException("The data type '" + typeSyntax + "' is not recognized.");
            }

			return (type.GetValueOrDefault(), length, precision, scale);
		}

		/// <summary>
		/// Splits a string into segments of no more than the specified length.
		/// </summary>
		/// <param name="text">The string to split.</param>
		/// <param name="maxLength">The maximum length of each split.</param>
		/// <param name="cutOffString">An optional string after which the split must be done.</param>
		/// <returns>The segments of the string</returns>
		public static IEnumerable<String> SplitLength(this String text, int maxLength, string cutOffString = null)
		{
			// With maxLength 4 and cutOffString ",", "a,b,c,d" yields "a,b" and then "c,d",
			// because the cut-off string is dropped and the next segment starts after it.
			if (text.Length <= maxLength)
            {
				yield return text;
			}
			else
			{
				Int32 cutOffLength = maxLength;
				for (Int32 i = 0; i < text.Length;)
				{
					if (i + maxLength >= text.Length)
					{
						yield return text.Substring(i);
					}
					else
					{
						var substring = text.Substring(i, maxLength);

						Int32 p = -1;
						if (!String.IsNullOrEmpty(cutOffString))
						{
							p = substring.LastIndexOf(cutOffString, StringComparison.Ordinal);
						}

						// A cut-off string at index 0 is ignored, so the full maxLength chunk is
						// used instead of an empty segment.
						if (p > 0)
						{
							cutOffLength = p + cutOffString.Length;
							yield return substring.Remove(p);
						}
						else
						{
							yield return substring;
						}
					}

					i += cutOffLength;
					cutOffLength = maxLength;
				}
			}
		}

		public static async Task<String> RegexReplaceAsync(this string text, string pattern, Func<Match, Task<String>> evaluator)
		{
			var matches = Regex.Matches(text, pattern);
			if (matches.Count > 0)
			{
				// Matches are replaced from last to first so earlier indices stay valid when a
				// replacement changes the length. Evaluators run one at a time in that order.
				for (Int32 i = matches.Count - 1; i >= 0; i--)
				{
					Match match = matches[i];
					var newValue = await evaluator(match).ConfigureAwait(false);
					text = text.Replace(match.Index, match.Length, newValue);
				}
			}

			return text;
		}
	}
}
