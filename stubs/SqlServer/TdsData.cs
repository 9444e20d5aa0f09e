// Part of the SQL Server stand-in: reads the TDS values a client sends and writes the tokens of
// a response.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace VelviNex.Stubs.SqlServer;

internal sealed class TdsReader
{
    private readonly byte[] _data;

    public TdsReader(byte[] data, int position)
    {
        _data = data;
        Position = position;
    }

    public int Position { get; private set; }

    public byte Byte() => _data[Position++];

    public ushort UShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

    public ReadOnlySpan<byte> Take(int length)
    {
        var span = _data.AsSpan(Position, length);
        Position += length;
        return span;
    }

    public string Unicode(int byteLength) => Encoding.Unicode.GetString(Take(byteLength));

    /// <summary>
    /// Reads a parameter's TYPE_INFO and value as a value SQLite can bind (null for NULL).
    /// </summary>
    public object TypedValue()
    {
        var type = Byte();
        switch (type)
        {
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // VARCHAR
            case 0xAF: // CHAR
            case 0xA5: // VARBINARY
            case 0xAD: // BINARY
                {
                    var maxLength = UShort();
                    var isText = type is 0xE7 or 0xEF or 0xA7 or 0xAF;
                    if (isText)
                    {
                        Take(5);
                    }

                    var bytes = maxLength == 0xFFFF ? PartiallyLengthPrefixed() : VariableLength();
                    if (bytes == null || !isText)
                    {
                        return bytes;
                    }

                    // VARCHAR and CHAR bytes are always decoded as Latin1 here, and the collation
                    // bytes skipped above are ignored, whereas SQL Server decodes them by the
                    // collation's code page.
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
            case 0x26: // INTN
            case 0x68: // BITN
                {
                    Byte();
                    var value = Take(Byte());
                    return value.Length switch
                    {
                        0 => null,
                        1 => (long)value[0],
                        2 => (long)BinaryPrimitives.ReadInt16LittleEndian(value),
                        4 => (long)BinaryPrimitives.ReadInt32LittleEndian(value),
                        _ => BinaryPrimitives.ReadInt64LittleEndian(value)
                    };
                }
            case 0x6D: // FLTN
                {
                    Byte();
                    var value = Take(Byte());
                    return value.Length switch
                    {
                        0 => null,
                        4 => (double)BinaryPrimitives.ReadSingleLittleEndian(value),
                        _ => BinaryPrimitives.ReadDoubleLittleEndian(value)
                    };
                }
            case 0x6E: // MONEYN
                {
                    Byte();
                    var value = Take(Byte());
                    // MONEY becomes a double here, so it can lose exactness, whereas SQL Server
                    // keeps it as an exact fixed-point value with four decimals.
                    return value.Length switch
                    {
                        0 => null,
                        4 => BinaryPrimitives.ReadInt32LittleEndian(value) / 10000.0,
                        _ => (((long)BinaryPrimitives.ReadInt32LittleEndian(value) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(value[4..])) / 10000.0
                    };
                }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
                {
                    Byte();
                    Byte();
                    var scale = Byte();
                    var value = Take(Byte());
                    if (value.Length == 0)
                    {
                        return null;
                    }

                    // DECIMAL and NUMERIC values are turned into a double here, so digits beyond
                    // double precision are lost, whereas SQL Server keeps the exact decimal value.
                    var magnitude = (double)new BigInteger(value[1..], isUnsigned: true) / Math.Pow(10, scale);
                    return value[0] == 1 ? magnitude : -magnitude;
                }
            case 0x6F: // DATETIMN
                {
                    Byte();
                    var value = Take(Byte());
                    if (value.Length == 0)
                    {
                        return null;
                    }

                    var date = value.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(value)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(value[2..]))
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(value)).AddMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(value[4..]) / 0.3);
                    return FormatDate(date);
                }
            case 0x28: // DATEN
                {
                    var value = Take(Byte());
                    return value.Length == 0 ? null : FormatDate(new DateTime(1, 1, 1).AddDays(value[0] | value[1] << 8 | value[2] << 16));
                }
            case 0x2A: // DATETIME2N
                {
                    var scale = Byte();
                    var value = Take(Byte());
                    if (value.Length == 0)
                    {
                        return null;
                    }

                    var timeBytes = value[..^3].ToArray();
                    Array.Resize(ref timeBytes, 8);
                    var time = BitConverter.ToInt64(timeBytes) * (long)Math.Pow(10, 7 - scale);
                    var days = value[^3] | value[^2] << 8 | value[^1] << 16;
                    return FormatDate(new DateTime(1, 1, 1).AddDays(days).AddTicks(time));
                }
            case 0x24: // GUID
                {
                    Byte();
                    var value = Take(Byte());
                    return value.Length == 0 ? null : new Guid(value).ToString("B");
                }
            default:
                // Parameter types outside this list, such as XML or datetimeoffset, throw here,
                // while SQL Server accepts them.
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
        }
    }

    private byte[] VariableLength()
    {
        var length = UShort();
        return length == 0xFFFF ? null : Take(length).ToArray();
    }

    private byte[] PartiallyLengthPrefixed()
    {
        if (BinaryPrimitives.ReadUInt64LittleEndian(Take(8)) == ulong.MaxValue)
        {
            return null;
        }

        using var value = new MemoryStream();
        for (var length = BinaryPrimitives.ReadInt32LittleEndian(Take(4)); length > 0; length = BinaryPrimitives.ReadInt32LittleEndian(Take(4)))
        {
            value.Write(Take(length));
        }

        return value.ToArray();
    }

    internal static string FormatDate(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
}

internal sealed class TdsWriter
{
    private readonly MemoryStream _buffer = new();

    public byte[] ToArray() => _buffer.ToArray();

    public void Byte(byte value) => _buffer.WriteByte(value);

    public void Bytes(ReadOnlySpan<byte> value) => _buffer.Write(value);

    public void UShort(ushort value)
    {
        Span<byte> bytes = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
        Bytes(bytes);
    }

    public void UShortBigEndian(ushort value)
    {
        Span<byte> bytes = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
        Bytes(bytes);
    }

    public void Int(int value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
        Bytes(bytes);
    }

    public void Long(long value)
    {
        Span<byte> bytes = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
        Bytes(bytes);
    }

    public void BVarChar(string value)
    {
        Byte((byte)value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    public void WriteEnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3);
        UShort((ushort)(3 + (newValue.Length + oldValue.Length) * 2));
        Byte(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void WriteDone(byte token, ushort status, long rowCount)
    {
        Byte(token);
        UShort(status);
        UShort(0xC1);
        Long(rowCount);
    }

    public void WriteError(int number, byte severity, string message)
    {
        // Every error names the server as this fixed address, not the instance name SQL Server
        // sends.
        const string serverName = "127.0.0.1";
        Byte(0xAA);
        UShort((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + 4));
        Int(number);
        Byte(1);
        Byte(severity);
        UShort((ushort)message.Length);
        Bytes(Encoding.Unicode.GetBytes(message));
        BVarChar(serverName);
        BVarChar(string.Empty);
        Int(1);
    }

    public void WriteResultSet(ResultSet result)
    {
        Byte(0x81);
        UShort((ushort)result.Columns.Count);
        foreach (var column in result.Columns)
        {
            Int(0);
            UShort(0x0001);
            switch (column.Kind)
            {
                case ColumnKind.Int: Byte(0x26); Byte(4); break;
                case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                case ColumnKind.Binary: Byte(0xA5); UShort(0xFFFF); break;
                default: Byte(0xE7); UShort(0xFFFF); Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }

            BVarChar(column.Name);
        }

        foreach (var row in result.Rows)
        {
            Byte(0xD1);
            for (var i = 0; i < row.Length; i++)
            {
                WriteValue(result.Columns[i].Kind, row[i]);
            }
        }
    }

    private void WriteValue(ColumnKind kind, object value)
    {
        if (value is null or DBNull)
        {
            if (kind is ColumnKind.Binary or ColumnKind.Text)
            {
                Long(-1);
            }
            else
            {
                Byte(0);
            }

            return;
        }

        switch (kind)
        {
            case ColumnKind.Int: Byte(4); Int(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
            case ColumnKind.BigInt: Byte(8); Long(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
            case ColumnKind.Float: Byte(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture))); break;
            case ColumnKind.Bit: Byte(1); Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0); break;
            case ColumnKind.DateTime:
                {
                    var date = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                    Byte(8);
                    Int((date.Date - new DateTime(1900, 1, 1)).Days);
                    Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                }
            default:
                {
                    var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    Long(bytes.Length);
                    if (bytes.Length > 0)
                    {
                        Int(bytes.Length);
                        Bytes(bytes);
                    }

                    Int(0);
                    break;
                }
        }
    }
}
