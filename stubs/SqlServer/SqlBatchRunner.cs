// Part of the SQL Server stand-in: runs a T-SQL batch on SQLite. It keeps DECLARE and SET
// variables itself and rewrites only the T-SQL forms the project sends: [names], N'text',
// [db]..[table] (the other database's file is attached), TOP n, WITH(NOLOCK), OUTPUT inserted.[col],
// GETDATE() and ISNULL.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace VelviNex.Stubs.SqlServer;

internal enum ColumnKind
{
    Text,
    Int,
    BigInt,
    Float,
    Bit,
    DateTime,
    Binary
}

internal sealed record ResultColumn(string Name, ColumnKind Kind);

internal sealed class ResultSet
{
    public List<ResultColumn> Columns { get; init; }

    public List<object[]> Rows { get; } = new();

    public long RowCount { get; init; }
}

internal sealed partial class SqlBatchRunner : IDisposable
{
    private readonly TdsServer _server;
    private readonly string _database;
    private readonly SqliteConnection _connection;
    private readonly HashSet<string> _attached = new(StringComparer.OrdinalIgnoreCase);

    public SqlBatchRunner(TdsServer server, string database, string path)
    {
        _server = server;
        _database = database;
        _connection = new SqliteConnection($"Data Source={path};Pooling=False");
        _connection.Open();
    }

    public void Dispose() => _connection.Dispose();

    [GeneratedRegex(@"(?<str>N?'(?:[^']|'')*')|(?<id>\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*"")|(?<comment>--[^\n]*|/\*[\s\S]*?\*/)|(?<word>@{0,2}[A-Za-z_#][A-Za-z0-9_#$@]*)|(?<ws>\s+)|(?<sym>.)")]
    private static partial Regex TokenPattern();

    /// <summary>
    /// Runs each statement of the batch and returns one result a statement (DECLARE and SET give
    /// none).
    /// </summary>
    public IEnumerable<ResultSet> Execute(string sql, Dictionary<string, object> parameters)
    {
        var variables = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
        var results = new List<ResultSet>();
        foreach (var statement in Split(sql))
        {
            var first = statement[0].Value.ToUpperInvariant();
            if (first == "DECLARE")
            {
                foreach (var declaration in SplitTopLevel(statement.Skip(1).ToList(), ","))
                {
                    var assign = declaration.FindIndex(t => t.Value == "=");
                    // The declared type is skipped, so a value keeps whatever type SQLite's SELECT
                    // gives it; for example, DECLARE @n int = '5' leaves the text '5' here, where
                    // SQL Server would convert it to the int 5.
                    variables[declaration[0].Value] = assign < 0 ? null : Evaluate(declaration.Skip(assign + 1), variables);
                }
            }
            else if (first == "SET" && statement.Count > 2 && statement[2].Value.StartsWith('@'))
            {
                var assign = statement.FindIndex(t => t.Value == "=");
                variables[statement[2].Value] = Evaluate(statement.Skip(assign + 1), variables);
            }
            else
            {
                results.Add(Run(Translate(statement), variables));
            }
        }

        return results;
    }

    private object Evaluate(IEnumerable<Match> expression, Dictionary<string, object> variables)
    {
        var result = Run("SELECT " + Translate(expression.ToList()), variables);
        return result.Rows.Count > 0 ? result.Rows[0][0] : null;
    }

    private ResultSet Run(string sql, Dictionary<string, object> variables)
    {
        using var command = new SqliteCommand(sql, _connection);
        foreach (var variable in variables)
        {
            command.Parameters.AddWithValue(variable.Key.StartsWith('@') ? variable.Key : "@" + variable.Key, variable.Value ?? DBNull.Value);
        }

        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            return new ResultSet { RowCount = reader.RecordsAffected };
        }

        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }

        var columns = Enumerable.Range(0, reader.FieldCount)
            .Select(i => new ResultColumn(reader.GetName(i), GetKind(DeclaredType(reader, i), rows.Select(r => r[i]).Where(v => v is not DBNull).ToList())))
            .ToList();
        var result = new ResultSet { Columns = columns, RowCount = rows.Count };
        result.Rows.AddRange(rows);
        return result;
    }

    private static string DeclaredType(SqliteDataReader reader, int ordinal)
    {
        try
        {
            return reader.GetDataTypeName(ordinal).ToUpperInvariant();
        }
        catch (InvalidOperationException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Kinds come from the values read and not only from the declared type, so a DECIMAL column
    /// whose rows hold 5 and 7 (stored by SQLite as integers) passes the all-long test and is
    /// reported as Int, where SQL Server would report decimal.
    /// </summary>
    private static ColumnKind GetKind(string declaredType, List<object> values)
    {
        if (declaredType.Contains("BIT"))
        {
            return ColumnKind.Bit;
        }

        if ((declaredType.Contains("DATE") || declaredType.Contains("TIME")) && values.All(v => v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, out _)))
        {
            return ColumnKind.DateTime;
        }

        if (values.Count > 0 ? values.All(v => v is long) : declaredType.Contains("INT"))
        {
            return declaredType.Contains("BIGINT") || values.Any(v => (long)v is > int.MaxValue or < int.MinValue) ? ColumnKind.BigInt : ColumnKind.Int;
        }

        if (values.Count > 0 && values.All(v => v is long or double))
        {
            return ColumnKind.Float;
        }

        return values.Any(v => v is byte[]) ? ColumnKind.Binary : ColumnKind.Text;
    }

    private static IEnumerable<List<Match>> Split(string sql)
    {
        var tokens = TokenPattern().Matches(sql).Where(m => !m.Groups["comment"].Success).ToList();
        return SplitTopLevel(tokens, ";").Where(s => s.Count > 0);
    }

    private static List<List<Match>> SplitTopLevel(List<Match> tokens, string separator)
    {
        var parts = new List<List<Match>> { new() };
        var depth = 0;
        foreach (var token in tokens)
        {
            depth += token.Value == "(" ? 1 : token.Value == ")" ? -1 : 0;
            if (depth == 0 && token.Value == separator)
            {
                parts.Add(new List<Match>());
            }
            else if (!token.Groups["ws"].Success || parts[^1].Count > 0)
            {
                parts[^1].Add(token);
            }
        }

        foreach (var part in parts)
        {
            while (part.Count > 0 && part[^1].Groups["ws"].Success)
            {
                part.RemoveAt(part.Count - 1);
            }
        }

        return parts;
    }

    /// <summary>
    /// Anything outside the rewritten forms reaches SQLite unchanged, so SQLite's rules apply
    /// there; for instance, text compared with = is case-sensitive, unlike SQL Server's usual
    /// case-insensitive default collation.
    /// </summary>
    private string Translate(List<Match> tokens)
    {
        var sql = new StringBuilder();
        var depth = 0;
        var limits = new Stack<(int depth, string count)>();
        var returning = new List<string>();

        // The index of the next token that is not white space, from start on.
        int Next(int start)
        {
            while (start < tokens.Count && tokens[start].Groups["ws"].Success)
            {
                start++;
            }

            return start;
        }

        bool Is(int index, string value) => index < tokens.Count && string.Equals(tokens[index].Value, value, StringComparison.OrdinalIgnoreCase);

        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            var value = token.Value;
            if (token.Groups["str"].Success)
            {
                sql.Append(value.TrimStart('N', 'n'));
            }
            else if (token.Groups["id"].Success || (token.Groups["word"].Success && !value.StartsWith('@') && Is(Next(i + 1), ".") && Is(Next(i + 1) + 1, ".")))
            {
                var name = Unquote(value);
                int dot = Next(i + 1);
                if (Is(dot, ".") && Is(dot + 1, "."))
                {
                    // [db]..[table]
                    var table = Next(dot + 2);
                    sql.Append(Quote(Attach(name))).Append('.').Append(Quote(Unquote(tokens[table].Value)));
                    i = table;
                }
                else
                {
                    sql.Append(Quote(name));
                }
            }
            else if (Is(i, "WITH") && Is(Next(i + 1), "(") && Is(Next(Next(i + 1) + 1), "NOLOCK"))
            {
                i = Next(Next(Next(i + 1) + 1) + 1);
            }
            else if (Is(i, "GETDATE") && Is(Next(i + 1), "("))
            {
                // GETDATE() yields text here rather than a datetime value, so its result is read
                // back as DateTime only when the column's declared type names DATE or TIME.
                sql.Append("strftime('%Y-%m-%d %H:%M:%f','now','localtime')");
                i = Next(Next(i + 1) + 1);
            }
            else if (Is(i, "ISNULL"))
            {
                // IFNULL takes no type from its first argument, so unlike SQL Server's ISNULL the
                // result is not converted or truncated to that argument's type.
                sql.Append("IFNULL");
            }
            else if (Is(i, "SELECT") && Is(Next(i + 1), "TOP"))
            {
                sql.Append(value);
                var count = Next(Next(i + 1) + 1);
                var parenthesised = Is(count, "(");
                if (parenthesised)
                {
                    count = Next(count + 1);
                }

                limits.Push((depth, tokens[count].Value));
                i = parenthesised ? Next(count + 1) : count;
            }
            else if (Is(i, "OUTPUT") && Is(Next(i + 1), "inserted"))
            {
                // OUTPUT inserted.[a], inserted.[b] becomes RETURNING "a", "b" at the end.
                var index = Next(i + 1);
                while (Is(index, "inserted"))
                {
                    var column = Next(Next(index + 1) + 1);
                    returning.Add(Quote(Unquote(tokens[column].Value)));
                    index = Next(column + 1);
                    if (!Is(index, ","))
                    {
                        break;
                    }

                    index = Next(index + 1);
                }

                i = index - 1;
            }
            else if (value == "(")
            {
                depth++;
                sql.Append(value);
            }
            else if (value == ")")
            {
                if (limits.Count > 0 && limits.Peek().depth == depth)
                {
                    sql.Append(" LIMIT ").Append(limits.Pop().count);
                }

                depth--;
                sql.Append(value);
            }
            else
            {
                sql.Append(value);
            }
        }

        while (limits.Count > 0)
        {
            sql.Append(" LIMIT ").Append(limits.Pop().count);
        }

        if (returning.Count > 0)
        {
            sql.Append(" RETURNING ").Append(string.Join(", ", returning));
        }

        return sql.ToString();
    }

    private string Attach(string database)
    {
        if (string.Equals(database, _database, StringComparison.OrdinalIgnoreCase))
        {
            return "main";
        }

        if (_attached.Add(database))
        {
            var path = _server.GetDatabasePath(database);
            if (path == null)
            {
                _attached.Remove(database);
                throw new InvalidOperationException($"Database '{database}' does not exist.");
            }

            using var command = new SqliteCommand("ATTACH DATABASE @path AS " + Quote(database), _connection);
            command.Parameters.AddWithValue("@path", path);
            command.ExecuteNonQuery();
        }

        return database;
    }

    private static string Unquote(string name) =>
        name.StartsWith('[') ? name[1..^1].Replace("]]", "]") : name.StartsWith('"') ? name[1..^1].Replace("\"\"", "\"") : name;

    private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
}
