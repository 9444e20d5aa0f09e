namespace VelviNex.BuildTool.Core;

using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;

/// <summary>
/// Methods for conversion between built-in .NET types.
/// </summary>
public static class Conversion
{
    /******************************************/

    /// <summary>
    /// Formatting string specifier for <see cref="DateTime"/> values in the SQL server date-time value format.
    /// Omits the trailing "Z" or time-zone offset.
    /// </summary>
    public const string SqlDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";

    /// <summary>
    /// Formatting string specifier for <see cref="DateTime"/> values in the SQL server date-only value format.
    /// </summary>
    public const string SqlDateFormat = "yyyy-MM-dd";

    /// <summary>
    /// Formatting string specifier for <see cref="DateTime"/> and <see cref="TimeSpan"/> values in the SQL server time-only value format.
    /// </summary>
    public const string SqlTimeFormat = "HH:mm:ss.fff";

    /// <summary>
    /// Formatting string specifier for <see cref="TimeSpan"/> values in the SQL server time-only value format.
    /// </summary>
    public const string SqlTimeSpanFormat = @"hh\:mm\:ss\.fff";

    /******************************************/

    // returns default value for the given type
    public static object? Default(Type type)
    {
        // if the target type is an enum, convert zero value to enum with same underlying type
        if (type.IsEnum)
            return Enum.ToObject(type, default(int));

        // if the target type is a primitive value, convert a zero value into the same type
        if (type.IsPrimitive)
            return Convert.ChangeType(0, type, CultureInfo.InvariantCulture);

        // if the target type is a value type, create the default value for that type
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    /// <summary>
    /// DBNull.Value counts as null as well, so database fields that hold no value take the same
    /// default path as a null reference.
    /// </summary>
    public static bool IsNull(this object? obj)
    {
        return obj == null || Convert.IsDBNull(obj);
    }

    /// <summary>
    /// When no default is given, the default of TTo is used: 0, false or null. That default is also
    /// returned when no conversion path succeeds.
    /// </summary>
    public static TTo To<TTo>(this object? obj, TTo defaultValue = default!)
    {
        return (TTo)To(obj, typeof(TTo), defaultValue!);
    }

    /// <summary>
    /// The fallback comes from Default: zero for enums and primitives, a default-constructed struct
    /// for other value types, and null for reference types.
    /// </summary>
    public static object? To(object? obj, Type targetType)
    {
        return To(obj, targetType, Default(targetType));
    }

    public static object? To(object? obj, Type targetType, object? defaultValue)
    {
        // if the incoming object is null or DBNull, convert it to the default value
        if (IsNull(obj))
            return defaultValue;

        // if the incoming object is already an instance of the target type, no conversion is necessary
        if (targetType.IsInstanceOfType(obj))
            return obj;


        // convert system types into target system types

        if (targetType == typeof(string))
            return ToString(obj) ?? defaultValue;

        // Nullable int and bool are matched here, before the general Nullable<> unwrapping below.
        // Their helpers already return null on failure, which then falls back to the default.
        if (targetType == typeof(int) || targetType == typeof(int?))
            return ToInt32(obj) ?? defaultValue;

        if (targetType == typeof(bool) || targetType == typeof(bool?))
            return ToBoolean(obj) ?? defaultValue;

        if (targetType == typeof(DataSet))
            return ToDataSet(obj) ?? defaultValue;

        if (targetType == typeof(DataTable))
            return ToDataTable(obj) ?? defaultValue;


        // convert system types into custom enum types

        if (targetType.IsEnum)
            return ToEnum(obj, targetType) ?? defaultValue;


        // convert system types into target nullable.value types

        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            // Unwrap Nullable<T> and convert to T. The caller's default passes through unchanged,
            // so a nullable target still gets null when it was given null.
            targetType = targetType.GenericTypeArguments[0];
            // The recursive call cannot loop, because the underlying type of a nullable is never
            // itself a nullable.
            return To(obj, targetType, defaultValue);
        }


        // convert into any other type using the generalized conversion method

        try
        {
            // This path only works for IConvertible values. Format and cast failures fall back to
            // the default. Other exceptions, such as OverflowException for an out-of-range number,
            // reach the caller.
            return Convert.ChangeType(obj, targetType, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return defaultValue;
        }
        catch (InvalidCastException)
        {
            return defaultValue;
        }
    }

    /******************************************/

    public static int ToInt32(object? obj, int defaultValue)
    {
        // Both null input and unconvertible input give defaultValue.
        return ToInt32(obj) ?? defaultValue;
    }

    /// <summary>
    /// Numeric casts are unchecked, so values wrap or truncate instead of failing. A long of
    /// 4294967297 gives 1, and a double of -2.9 gives -2. A decimal outside the int range throws
    /// OverflowException. For dates and times, only the low 32 bits of the tick count are kept.
    /// </summary>
    public static int? ToInt32(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // int32
        if (obj is int int32Val)
            return int32Val;

        // uint32
        if (obj is uint uint32Val)
            return (int)uint32Val;

        // int64
        if (obj is long int64Val)
            return (int)int64Val;

        // uint64
        if (obj is ulong uint64Val)
            return (int)uint64Val;

        // int16
        if (obj is short int16Val)
            return int16Val;

        // uint16
        if (obj is ushort uint16Val)
            return uint16Val;

        // byte
        if (obj is byte byteVal)
            return byteVal;

        // sbyte
        if (obj is sbyte sbyteVal)
            return sbyteVal;

        // decimal
        if (obj is decimal decimalVal)
            return (int)decimalVal;

        // float
        if (obj is float floatVal)
            return (int)floatVal;

        // double
        if (obj is double doubleVal)
            return (int)doubleVal;

        // bool
        if (obj is bool boolVal)
            return boolVal ? 1 : 0;

        // DateTime
        if (obj is DateTime dateVal)
            return (int)dateVal.Ticks;

        // DateTimeOffset
        if (obj is DateTimeOffset dateOffsVal)
            return (int)dateOffsVal.Ticks;

        // TimeSpan
        if (obj is TimeSpan timeVal)
            return (int)timeVal.Ticks;

        // string
        if (obj is string stringVal)
            return int.TryParse(stringVal, out int result) ? result : null;

        // Types not listed here, such as Guid or DataTable, give null rather than an exception.
        return null;
    }

    // converts an object into an enum
    public static T ToEnum<T>(object? obj, T defaultValue = default) where T : struct
    {
        // The default is used when ToEnum returns null, which happens for null, dates, times,
        // empty strings and unmatched names.
        return (T)(ToEnum(obj, typeof(T)) ?? defaultValue);
    }

    // converts an object into a variable of type System.Enum
    // returns null if the enum value cannot be found
    public static object? ToEnum(object? obj, Type enumType)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // int32
        if (obj is int int32Val)
            return Enum.ToObject(enumType, int32Val);

        // uint32
        if (obj is uint uint32Val)
            return Enum.ToObject(enumType, uint32Val);

        // long
        if (obj is long longVal)
            return Enum.ToObject(enumType, longVal);

        // ulong
        if (obj is ulong ulongVal)
            return Enum.ToObject(enumType, ulongVal);

        // short
        if (obj is short shortVal)
            return Enum.ToObject(enumType, shortVal);

        // ushort
        if (obj is ushort ushortVal)
            return Enum.ToObject(enumType, ushortVal);

        // byte
        if (obj is byte byteVal)
            return Enum.ToObject(enumType, byteVal);

        // sbyte
        if (obj is sbyte sbyteVal)
            return Enum.ToObject(enumType, sbyteVal);

        // decimal
        if (obj is decimal decVal)
            return Enum.ToObject(enumType, (int)decVal);

        // float
        if (obj is float floatVal)
            return Enum.ToObject(enumType, (int)floatVal);

        // double
        if (obj is double doubleVal)
            return Enum.ToObject(enumType, (int)doubleVal);

        // bool
        if (obj is bool boolVal)
            return Enum.ToObject(enumType, boolVal ? 1 : 0);

        // DateTime
        if (obj is DateTime)
            return null;

        // DateTimeOffset
        if (obj is DateTimeOffset)
            return null;

        // TimeSpan
        if (obj is TimeSpan)
            return null;

        // string
        if (obj is string stringVal)
        {
            // empty string check
            if (string.IsNullOrEmpty(stringVal))
                return null;

            // int32 matching
            if (int.TryParse(stringVal, out int intVal))
                return Enum.ToObject(enumType, intVal);

            // enum type parsing
            try
            {
                // Spaces are removed and case is ignored, so "dark blue" matches a member named
                // DarkBlue. Numeric strings were handled above. Enum.ToObject does not check that
                // the number is a defined member, so "42" yields the value 42 even when no member
                // has it.
                return Enum.Parse(enumType, stringVal.Replace(" ", ""), ignoreCase: true);
            }
            catch (ArgumentException)
            {
            }
        }

        // A failed name lookup and any unlisted input type both give null.
        return null;
    }

    /******************************************/

    public static bool ToBoolean(object obj, bool defaultValue)
    {
        // A null or unrecognised value gives defaultValue.
        return ToBoolean(obj) ?? defaultValue;
    }

    /// <summary>
    /// Any nonzero number, tick count or parsed integer counts as true. The string steps run in
    /// order: bool.TryParse, then integer parsing (so "2" is true), then yes/y and no/n, then the
    /// XML boolean rules.
    /// </summary>
    public static bool? ToBoolean(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // int32
        if (obj is int int32Val)
            return int32Val != 0;

        // uint32
        if (obj is uint uint32Val)
            return uint32Val != 0;

        // long
        if (obj is long longVal)
            return longVal != 0;

        // ulong
        if (obj is ulong ulongVal)
            return ulongVal != 0;

        // short
        if (obj is short shortVal)
            return shortVal != 0;

        // ushort
        if (obj is ushort ushortVal)
            return ushortVal != 0;

        // byte
        if (obj is byte byteVal)
            return byteVal != 0;

        // sbyte
        if (obj is sbyte sbyteVal)
            return sbyteVal != 0;

        // decimal
        if (obj is decimal decimalVal)
            return decimalVal != 0m;

        // float
        if (obj is float floatVal)
            return floatVal != 0f;

        // double
        if (obj is double doubleVal)
            return doubleVal != 0;

        // bool
        if (obj is bool boolVal)
            return boolVal;

        // DateTime
        if (obj is DateTime dateVal)
            return dateVal.Ticks != 0;

        // DateTimeOffset
        if (obj is DateTimeOffset dateOffsVal)
            return dateOffsVal.Ticks != 0;

        // TimeSpan
        if (obj is TimeSpan timeVal)
            return timeVal.Ticks != 0;

        // string
        if (obj is string stringVal)
        {
            // empty string check
            if (string.IsNullOrEmpty(stringVal))
                return null;

            // boolean parsing
            if (bool.TryParse(stringVal, out bool boolResult))
                return boolResult;

            // int32 parsing
            if (int.TryParse(stringVal, out int int32Result))
                return int32Result != 0;

            // other values
            if (string.Equals("yes", stringVal, StringComparison.OrdinalIgnoreCase)
                || string.Equals("y", stringVal, StringComparison.OrdinalIgnoreCase))
            {
                // "yes" and "y" are compared ordinal and case-insensitive, so "YES" also gives
                // true.
                return true;
            }

            // "no" and "n" are matched the same way and give false.
            if (string.Equals("no", stringVal, StringComparison.OrdinalIgnoreCase)
                || string.Equals("n", stringVal, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // XmlConvert accepts "true", "false", "1" and "0" with surrounding whitespace. That
            // lets " true " or " 1 " pass after the stricter steps above have failed.
            try
            {
                return XmlConvert.ToBoolean(stringVal);
            }
            catch (FormatException)
            {
                // A string that matches none of the forms gives null, so the caller's default
                // applies.
                return null;
            }
        }

        // Any other type, such as Guid, cannot be read as a boolean.
        return null;
    }

    /******************************************/

    public static string? ToString(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // int32
        if (obj is int int32Val)
            return int32Val.ToString(CultureInfo.InvariantCulture);

        // uint32
        if (obj is uint uint32Val)
            return uint32Val.ToString(CultureInfo.InvariantCulture);

        // long
        if (obj is long int64Val)
            return int64Val.ToString(CultureInfo.InvariantCulture);

        // ulong
        if (obj is ulong uint64Val)
            return uint64Val.ToString(CultureInfo.InvariantCulture);

        // short
        if (obj is short int16Val)
            return int16Val.ToString(CultureInfo.InvariantCulture);

        // ushort
        if (obj is ushort uint16Val)
            return uint16Val.ToString(CultureInfo.InvariantCulture);

        // byte
        if (obj is byte byteVal)
            return byteVal.ToString(CultureInfo.InvariantCulture);

        // sbyte
        if (obj is sbyte sbyteVal)
            return sbyteVal.ToString(CultureInfo.InvariantCulture);

        // decimal
        if (obj is decimal decimalVal)
            return decimalVal.ToString(CultureInfo.InvariantCulture);

        // float
        if (obj is float floatVal)
            return floatVal.ToString(CultureInfo.InvariantCulture);

        // double
        if (obj is double doubleVal)
            return doubleVal.ToString(CultureInfo.InvariantCulture);

        // bool
        if (obj is bool boolVal)
            return boolVal.ToString(CultureInfo.InvariantCulture);

        // Guid
        if (obj is Guid guidVal)
            return guidVal.ToString("B");

        // DateTime
        if (obj is DateTime dateVal)
            return dateVal.ToString(SqlDateTimeFormat, CultureInfo.InvariantCulture);

        // DateTimeOffset
        if (obj is DateTimeOffset dateOffsVal)
            return dateOffsVal.ToString(SqlDateTimeFormat, CultureInfo.InvariantCulture);

        // TimeSpan
        if (obj is TimeSpan timeVal)
            return timeVal.ToString(SqlTimeSpanFormat);

        // DataSet
        if (obj is DataSet dataSetVal)
            return $"{dataSetVal.Tables.Count} table(s) containing {dataSetVal.Tables.Cast<DataTable>().Sum(t => t.Rows.Count)} row(s)";

        // DataTable
        if (obj is DataTable tableVal)
            return $"{tableVal.Rows.Count} row(s)";

        // string
        if (obj is string stringVal)
            return stringVal;

        // default behavior
        return obj.ToString();
    }

    /// <summary>
    /// Quotes and escapes an object according to common T-SQL standards.
    /// </summary>
    /// <param name="obj">
    /// The value to quote.
    /// </param>
    /// <returns>
    /// A string-formatted value escaped to adhere to T-SQL standards.
    /// </returns>
    public static string QuoteSqlValue(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return "NULL";

        // int32
        if (obj is int int32Val)
            return int32Val.ToString(CultureInfo.InvariantCulture);

        // uint32
        if (obj is uint uint32Val)
            return uint32Val.ToString(CultureInfo.InvariantCulture);

        // long
        if (obj is long int64Val)
            return int64Val.ToString(CultureInfo.InvariantCulture);

        // ulong
        if (obj is ulong uint64Val)
            return uint64Val.ToString(CultureInfo.InvariantCulture);

        // short
        if (obj is short int16Val)
            return int16Val.ToString(CultureInfo.InvariantCulture);

        // ushort
        if (obj is ushort uint16Val)
            return uint16Val.ToString(CultureInfo.InvariantCulture);

        // byte
        if (obj is byte byteVal)
            return byteVal.ToString(CultureInfo.InvariantCulture);

        // sbyte
        if (obj is sbyte sbyteVal)
            return sbyteVal.ToString(CultureInfo.InvariantCulture);

        // decimal
        if (obj is decimal decimalVal)
            return decimalVal.ToString(CultureInfo.InvariantCulture);

        // float
        if (obj is float floatVal)
            return floatVal.ToString(CultureInfo.InvariantCulture);

        // double
        if (obj is double doubleVal)
            return doubleVal.ToString(CultureInfo.InvariantCulture);

        // bool
        if (obj is bool boolVal)
            return boolVal ? "1" : "0";

        // Guid
        if (obj is Guid guidVal)
            return guidVal.ToString("B").QuoteSqlValue();

        // DateTime
        if (obj is DateTime dateVal)
            return dateVal.QuoteSqlValue();

        // DateTimeOffset
        if (obj is DateTimeOffset dateOffsVal)
            return dateOffsVal.QuoteSqlValue();

        // TimeSpan
        if (obj is TimeSpan timeVal)
            return timeVal.QuoteSqlValue();

        // string
        if (obj is string stringVal)
            return stringVal.QuoteSqlValue();

        // abort default behavior
        throw new ArgumentException($"The object type '{obj.GetType().Name}' cannot be quoted for SQL.", nameof(obj));
    }

    /******************************************/

    public static DataSet? ToDataSet(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // DataSet
        if (obj is DataSet dsVal)
            return dsVal;

        // DataTable
        if (obj is DataTable dtVal)
            return new()
            {
                Locale = CultureInfo.InvariantCulture,
                Tables = { dtVal.DataSet != null ? dtVal.Copy() : dtVal } 
            };

        // DataRow
        if (obj is DataRow drVal)
        {
            // The copy keeps only column names and data types, and holds this single row. Keys,
            // constraints and expressions of the source table are not carried over.
            DataTable newDtVal = new() { Locale = CultureInfo.InvariantCulture };
            foreach (DataColumn dc in drVal.Table.Columns)
                newDtVal.Columns.Add(dc.ColumnName, dc.DataType);
            // ItemArray copies the values out, so the source row and its table stay unchanged.
            newDtVal.Rows.Add(drVal.ItemArray);

            // The new table belongs to no other set, so it can be added directly.
            return new()
            {
                Locale = CultureInfo.InvariantCulture,
                Tables = { newDtVal }
            };
        }

        // string
        if (obj is string stringVal)
            return Serialization.CsvReader.ParseDataSet(stringVal);

        // default behavior
        {
            // This fallback wraps any other value as a one-row, one-column table. The column is
            // auto-named and uses the default column type.
            DataTable dt = new() { Locale = CultureInfo.InvariantCulture };
            dt.Columns.Add();
            dt.Rows.Add(new[] { obj });

            return new()
            {
                Locale = CultureInfo.InvariantCulture,
                Tables = { dt }
            };
        }
    }

    /// <summary>
    /// A DataSet is reduced through ScalarTable. A DataTable is returned as is, not copied, so the
    /// caller shares it.
    /// </summary>
    public static DataTable? ToDataTable(object? obj)
    {
        // check for null/DBNull reference
        if (IsNull(obj))
            return null;

        // DataSet
        if (obj is DataSet dsVal)
            return dsVal.ScalarTable();

        // DataTable
        if (obj is DataTable dtVal)
            return dtVal;

        // DataRow
        if (obj is DataRow drVal)
        {
            // The copy keeps only column names and types plus this one row, the same as in
            // ToDataSet.
            DataTable newDtVal = new() { Locale = CultureInfo.InvariantCulture };
            foreach (DataColumn dc in drVal.Table.Columns)
                newDtVal.Columns.Add(dc.ColumnName, dc.DataType);
            newDtVal.Rows.Add(drVal.ItemArray);

            // The returned table is free-standing and not attached to any DataSet.
            return newDtVal;
        }

        // string
        if (obj is string stringVal)
        {
            // The text is parsed as CSV into a set first, then reduced the same way as a DataSet
            // argument.
            DataSet ds = Serialization.CsvReader.ParseDataSet(stringVal);
            return ds.ScalarTable();
        }

        // default behavior
        {
            // Any other value becomes a single cell in one auto-named column.
            DataTable dt = new() { Locale = CultureInfo.InvariantCulture };
            dt.Columns.Add();
            dt.Rows.Add(new[] { obj });
            return dt;
        }
    }

    /******************************************/

    public static bool IsPrintable(this char c)
    {
        // whitespace check
        if (char.IsWhiteSpace(c))
            return true;

        // Other check
        UnicodeCategory category = char.GetUnicodeCategory(c);

        // Whitespace is checked first, so tab and newline count as printable even though their
        // category is Control. A lone surrogate half is not printable by itself.
        return category switch
        {
            UnicodeCategory.Control => false,
            UnicodeCategory.OtherNotAssigned => false,
            UnicodeCategory.Surrogate => false,
            _ => true,
        };
    }

    /******************************************/

    public static object? ToSqlType(object? obj, System.Data.SqlDbType sqlDbType)
    {
        // These conversions use To<T> with the type default. A null or DBNull input therefore
        // becomes 0, false, DateTime.MinValue or Guid.Empty, not DBNull. Only the string types
        // give null.
        switch (sqlDbType)
        {
            case System.Data.SqlDbType.BigInt: return To<long>(obj);
            case System.Data.SqlDbType.Int: return To<int>(obj);
            case System.Data.SqlDbType.Bit: return To<bool>(obj);
            case System.Data.SqlDbType.TinyInt: return To<byte>(obj);
            case System.Data.SqlDbType.SmallInt: return To<short>(obj);

            case System.Data.SqlDbType.Char:
            case System.Data.SqlDbType.NChar:
            case System.Data.SqlDbType.NText:
            case System.Data.SqlDbType.NVarChar:
            case System.Data.SqlDbType.Text:
            case System.Data.SqlDbType.VarChar:
            case System.Data.SqlDbType.Xml: return To<string>(obj);

            case System.Data.SqlDbType.DateTime:
            case System.Data.SqlDbType.SmallDateTime:
            case System.Data.SqlDbType.Date:
            case System.Data.SqlDbType.DateTime2: return To<DateTime>(obj);
            case System.Data.SqlDbType.DateTimeOffset: return To<DateTimeOffset>(obj);
            case System.Data.SqlDbType.Time: return To<TimeSpan>(obj);

            case System.Data.SqlDbType.Decimal:
            case System.Data.SqlDbType.Money:
            case System.Data.SqlDbType.SmallMoney: return To<decimal>(obj);
            case System.Data.SqlDbType.Float: return To<double>(obj);
            case System.Data.SqlDbType.Real: return To<float>(obj);

            case System.Data.SqlDbType.Binary:
            case System.Data.SqlDbType.Image:
            case System.Data.SqlDbType.Timestamp:
            // Only an input that is already a byte[] survives. Anything else fails the conversion
            // and gives null.
            case System.Data.SqlDbType.VarBinary: return To<byte[]>(obj);

            // Only a Guid input converts. Other values, including Guid strings, fail the
            // conversion and give Guid.Empty.
            case System.Data.SqlDbType.UniqueIdentifier: return To<Guid>(obj);


            // Variant, UDT, table-valued and unknown types are passed through unconverted.
            case System.Data.SqlDbType.Variant:
            case System.Data.SqlDbType.Udt:
            case System.Data.SqlDbType.Structured:
            default:
                return obj;
        }
    }

    /******************************************/
}
