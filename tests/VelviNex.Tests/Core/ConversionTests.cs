/*
 * Checks that Conversion writes dates in one fixed culture-independent form, parses float text
 * without losing digits, and gives booleans as the T-SQL literals 1 and 0.
 */
using System.Data;
using System.Globalization;
using VelviNex.BuildTool.Core;
using Xunit;

namespace VelviNex.Tests.Core;

public class ConversionTests
{
    [Fact]
    public void SqlValuesKeepTheirPrecisionCultureAndTSqlForm()
    {
        var culture = CultureInfo.CurrentCulture;
        // th-TH uses the Thai Buddhist calendar by default, so culture-dependent formatting would
        // shift the year; the finally block puts the caller's culture back for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            Assert.Equal("2020-01-02T03:04:05.000", Conversion.ToString(new DateTime(2020, 1, 2, 3, 4, 5)));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(0.123456789012, Conversion.ToSqlType("0.123456789012", SqlDbType.Float));
        Assert.Equal("1", Conversion.QuoteSqlValue(true));
        Assert.Equal("0", Conversion.QuoteSqlValue(false));
    }
}
