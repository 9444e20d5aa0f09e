// Stand-in for the Financials SQL Server (not a real SQL Server): a TDS listener on 127.0.0.1 that
// System.Data.SqlClient connects to with encryption off. It answers PRELOGIN without encryption,
// checks LOGIN7 against its own logins, runs SQL batches and sp_executesql calls through
// SqlBatchRunner on SQLite files (one per database name) and sends the results, or the errors as
// ERROR tokens.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace VelviNex.Stubs.SqlServer;

public sealed class TdsServer : IDisposable
{
    private readonly CancellationTokenSource _stopping = new();
    private TcpListener _listener;

    public TdsServer(string dataFolder)
    {
        DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public string DataFolder { get; }

    /// <summary>
    /// Runs the seed file once, when the data folder has no logins yet. Each "-- database: NAME"
    /// line starts the SQLite statements for that database's file.
    /// </summary>
    public void Seed(string seedPath)
    {
        if (GetDatabasePath("master") != null)
        {
            return;
        }

        foreach (var section in File.ReadAllText(seedPath).Split("-- database: ", StringSplitOptions.RemoveEmptyEntries))
        {
            var newLine = section.IndexOf('\n');
            if (newLine < 0)
            {
                continue;
            }

            using var connection = new SqliteConnection($"Data Source={Path.Combine(DataFolder, section[..newLine].Trim() + ".db")}");
            connection.Open();
            using var command = new SqliteCommand(section[newLine..], connection);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Starts listening on 127.0.0.1 and returns the port (0 picks a free one).
    /// </summary>
    public int Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
        return ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    public void Dispose()
    {
        _stopping.Cancel();
        _listener?.Stop();
    }

    internal string GetDatabasePath(string name) =>
        Directory.GetFiles(DataFolder, "*.db").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));

    internal bool CheckLogin(string userName, string password)
    {
        using var connection = new SqliteConnection($"Data Source={GetDatabasePath("master")}");
        connection.Open();
        // Logins are checked against a LOGINS table in the master SQLite file, comparing the
        // password as stored text, rather than against SQL Server's own login catalog.
        using var command = new SqliteCommand("SELECT COUNT(*) FROM LOGINS WHERE NAME = @name COLLATE NOCASE AND PASSWORD = @password", connection);
        command.Parameters.AddWithValue("@name", userName);
        command.Parameters.AddWithValue("@password", password);
        return (long)command.ExecuteScalar() > 0;
    }

    private async Task AcceptAsync()
    {
        while (!_stopping.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stopping.Token).ConfigureAwait(false);
            }
            catch (Exception) when (_stopping.IsCancellationRequested)
            {
                return;
            }

            _ = Task.Run(() => new TdsSession(this, client).RunAsync(_stopping.Token));
        }
    }
}

/// <summary>
/// One client connection.
/// </summary>
internal sealed class TdsSession
{
    private const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    // SQL_Latin1_General_CP1_CI_AS
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly TdsServer _server;
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private int _packetSize = 4096;
    private SqlBatchRunner _runner;

    public TdsSession(TdsServer server, TcpClient client)
    {
        _server = server;
        _client = client;
        _stream = client.GetStream();
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var (type, payload) = await ReadMessageAsync(cancellationToken).ConfigureAwait(false);
                if (payload == null)
                {
                    return;
                }

                var response = new TdsWriter();
                switch (type)
                {
                    case PreLogin:
                        WritePreLogin(response);
                        break;
                    case Login7:
                        if (!Login(payload, response))
                        {
                            await SendAsync(response, cancellationToken).ConfigureAwait(false);
                            return;
                        }
                        break;
                    case SqlBatch:
                        Execute(Encoding.Unicode.GetString(payload, SkipHeaders(payload), payload.Length - SkipHeaders(payload)), new Dictionary<string, object>(), false, response);
                        break;
                    case Rpc:
                        ExecuteRpc(payload, response);
                        break;
                    // The attention is only acknowledged. Each request here has already run to
                    // completion before the next message is read, so nothing is cancelled, unlike
                    // SQL Server, which stops the running batch.
                    case Attention:
                        response.WriteDone(Done, DoneAttention, 0);
                        break;
                    // Transaction manager requests get an empty DONE and start, commit or roll
                    // back nothing, whereas SQL Server carries out the requested transaction
                    // operation.
                    case TransactionManager:
                        response.WriteDone(Done, 0, 0);
                        break;
                    default:
                        return;
                }

                await SendAsync(response, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested || !_client.Connected)
        {
        }
        catch (IOException)
        {
        }
        finally
        {
            _runner?.Dispose();
            _client.Dispose();
        }
    }

    private async Task<(byte type, byte[] payload)> ReadMessageAsync(CancellationToken cancellationToken)
    {
        using var message = new MemoryStream();
        var header = new byte[8];
        byte type;
        do
        {
            if (!await ReadExactlyAsync(header, cancellationToken).ConfigureAwait(false))
            {
                return (0, null);
            }

            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!await ReadExactlyAsync(body, cancellationToken).ConfigureAwait(false))
            {
                return (0, null);
            }

            message.Write(body);
        }
        while ((header[1] & 0x01) == 0);

        return (type, message.ToArray());
    }

    private async Task<bool> ReadExactlyAsync(byte[] buffer, CancellationToken cancellationToken)
    {
        try
        {
            await _stream.ReadExactlyAsync(buffer, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }

    private async Task SendAsync(TdsWriter response, CancellationToken cancellationToken)
    {
        var data = response.ToArray();
        var chunkSize = _packetSize - 8;
        byte packetId = 1;
        for (var offset = 0; offset == 0 || offset < data.Length; offset += chunkSize)
        {
            var length = Math.Min(chunkSize, data.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = TabularResult;
            packet[1] = (byte)(offset + length >= data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, length);
            await _stream.WriteAsync(packet, cancellationToken).ConfigureAwait(false);
        }
    }

    private static void WritePreLogin(TdsWriter response)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data.
        byte[] options = { 0x00, 0x01, 0x02, 0x03, 0x04 };
        byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[4], new byte[] { 0x00 } };
        var offset = options.Length * 5 + 1;
        for (var i = 0; i < options.Length; i++)
        {
            response.Byte(options[i]);
            response.UShortBigEndian((ushort)offset);
            response.UShortBigEndian((ushort)values[i].Length);
            offset += values[i].Length;
        }

        response.Byte(0xFF);
        foreach (var value in values)
        {
            response.Bytes(value);
        }
    }

    private bool Login(byte[] login, TdsWriter response)
    {
        string ReadString(int position, bool password = false)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(position));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(position + 2)) * 2;
            var bytes = login.AsSpan(offset, length).ToArray();
            if (password)
            {
                for (var i = 0; i < bytes.Length; i++)
                {
                    var b = (byte)(bytes[i] ^ 0xA5);
                    bytes[i] = (byte)((b << 4) | (b >> 4));
                }
            }

            return Encoding.Unicode.GetString(bytes);
        }

        var userName = ReadString(40);
        var database = ReadString(68);
        if (database.Length == 0)
        {
            database = "master";
        }

        if (!_server.CheckLogin(userName, ReadString(44, true)))
        {
            response.WriteError(18456, 14, $"Login failed for user '{userName}'.");
            response.WriteDone(Done, DoneError, 0);
            return false;
        }

        var path = _server.GetDatabasePath(database);
        if (path == null)
        {
            response.WriteError(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            response.WriteDone(Done, DoneError, 0);
            return false;
        }

        _runner = new SqlBatchRunner(_server, database, path);
        var packetSize = BinaryPrimitives.ReadInt32LittleEndian(login.AsSpan(8));
        if (packetSize >= 512)
        {
            _packetSize = Math.Min(packetSize, 32767);
        }

        response.WriteEnvChange(1, database, "master");
        response.Byte(0xE3);
        response.UShort(8);
        response.Byte(7);
        response.Byte((byte)Collation.Length);
        response.Bytes(Collation);
        response.Byte(0);

        var programName = "VelviNex SQL stand-in";
        response.Byte(0xAD);
        response.UShort((ushort)(1 + 4 + 1 + programName.Length * 2 + 4));
        response.Byte(0x01);
        response.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        response.BVarChar(programName);
        response.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        response.WriteEnvChange(4, _packetSize.ToString(), "4096");
        if ((login[27] & 0x10) != 0)
        {
            // FEATUREEXTACK with no features acknowledged.
            response.Byte(0xAE);
            response.Byte(0xFF);
        }

        response.WriteDone(Done, 0, 0);
        return true;
    }

    private static int SkipHeaders(byte[] payload) => (int)BinaryPrimitives.ReadUInt32LittleEndian(payload);

    private void ExecuteRpc(byte[] payload, TdsWriter response)
    {
        var reader = new TdsReader(payload, SkipHeaders(payload));
        var nameLength = reader.UShort();
        var procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Unicode(nameLength * 2);
        reader.UShort();

        var parameters = new List<(string name, object value)>();
        while (reader.Position < payload.Length)
        {
            var name = reader.Unicode(reader.Byte() * 2);
            // The parameter status flags are read and ignored, so a parameter marked OUTPUT is
            // treated like an input.
            reader.Byte();
            parameters.Add((name, reader.TypedValue()));
        }

        if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
        {
            // Only sp_executesql is run. Any other procedure name, or a call by a procedure id
            // other than 10, gets error 2812, where SQL Server would run the procedure.
            response.WriteError(2812, 16, $"Could not find stored procedure '{procedure}'.");
            response.WriteDone(DoneProc, DoneError, 0);
            return;
        }

        // The second parameter, which declares the parameters' types, is skipped. Values keep the
        // types they were sent with, and no declared type or OUTPUT marker is applied.
        Execute((string)parameters[0].value, parameters.Skip(2).ToDictionary(p => p.name, p => p.value), true, response);
    }

    private void Execute(string sql, Dictionary<string, object> parameters, bool inProcedure, TdsWriter response)
    {
        var doneToken = inProcedure ? DoneInProc : Done;
        try
        {
            foreach (var result in _runner.Execute(sql, parameters))
            {
                if (result.Columns != null)
                {
                    response.WriteResultSet(result);
                }

                response.WriteDone(doneToken, DoneCount | DoneMore, result.RowCount);
            }
        }
        catch (Exception ex)
        {
            // Every failure from the runner is reported as error 50000, severity 16, with the
            // exception's message, not with the specific error number SQL Server would give.
            response.WriteError(50000, 16, ex.Message);
            response.WriteDone(inProcedure ? DoneProc : Done, DoneError, 0);
            return;
        }

        if (inProcedure)
        {
            response.Byte(0x79);
            // The return status is always 0 and no output parameter values follow, whereas SQL
            // Server sends back the values of sp_executesql's OUTPUT parameters.
            response.Int(0);
            response.WriteDone(DoneProc, 0, 0);
        }
        else
        {
            response.WriteDone(Done, 0, 0);
        }
    }
}
