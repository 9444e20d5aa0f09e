/*
 * Renders DateTimeOffset, DateTime and TimeSpan values as SQL literals: each is formatted with one
 * of Conversion's SQL format strings under the invariant culture and then passed to the string
 * QuoteSqlValue with false. When treatMinValueAsNull is set, the type's MinValue is written as the
 * bare NULL keyword instead.
 */
using System.Globalization;

namespace VelviNex.BuildTool.Core;

/// <summary>
///   Extension methods for <see cref="DateTime"/> and <see cref="DateTimeOffset"/>.
/// </summary>
public static class DateTimeExtensionMethods
{    
    public static string QuoteSqlValue(this DateTimeOffset value, bool includeDate = true, bool includeTime = true, bool treatMinValueAsNull = false)
    {
        if (treatMinValueAsNull && value == DateTimeOffset.MinValue)
            return "NULL";

        // includeDate wins: when it is set, includeTime only chooses between the date-time and
        // date formats. Time-only output needs includeDate false and includeTime true, and both
        // false throws.
        if (includeDate)
            return value.ToString(includeTime ? Conversion.SqlDateTimeFormat : Conversion.SqlDateFormat, CultureInfo.InvariantCulture).QuoteSqlValue(false);

        if (!includeTime)
            throw new ArgumentException("includeDate and includeTime cannot both be false", nameof(includeDate));

        return value.ToString(Conversion.SqlTimeFormat, CultureInfo.InvariantCulture).QuoteSqlValue(false);
    }

    public static string QuoteSqlValue(this DateTime value, bool includeDate = true, bool includeTime = true, bool treatMinValueAsNull = false)
    {
        if (treatMinValueAsNull && value == DateTime.MinValue)
            return "NULL";

        if (includeDate)
            return value.ToString(includeTime ? Conversion.SqlDateTimeFormat : Conversion.SqlDateFormat, CultureInfo.InvariantCulture).QuoteSqlValue(false);

        if (!includeTime)
            throw new ArgumentException("includeDate and includeTime cannot both be false", nameof(includeDate));

        return value.ToString(Conversion.SqlTimeFormat, CultureInfo.InvariantCulture).QuoteSqlValue(false);
    }

    public static string QuoteSqlValue(this TimeSpan value, bool treatMinValueAsNull = false)
    {
        if (treatMinValueAsNull && value == TimeSpan.MinValue)
            return "NULL";
        
        return value.ToString(Conversion.SqlTimeSpanFormat, CultureInfo.InvariantCulture).QuoteSqlValue(false);
    }
}
