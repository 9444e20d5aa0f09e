/*
 * Parses CSV text with CsvReader.Parse into records, and with ParseDataSet into a DataSet in which
 * a blank line ends one table and starts the next.
 */
using VelviNex.BuildTool.Core.Serialization;
using Xunit;

namespace VelviNex.Tests.Core;

public class CsvReaderTests
{
    [Fact]
    public void ReadsQuotedFieldsAndSplitsTablesAtBlankLines()
    {
        var records = CsvReader.Parse("a,\"b,c\",\"say \"\"hi\"\"\"\r\n\r\nx,\"two\r\nlines\"\r\n");
        // A trailing comma adds an empty last field, so rows can differ in length, and a space
        // after a closing quote is dropped, giving q.
        var trailing = CsvReader.Parse("a,b,\r\nc,,\r\na,b\r\n\"q\" ,");
        var data = CsvReader.ParseDataSet("1,2\r\n3,4\r\n\r\nk\r\n");

        Assert.Equal(new[] { "a", "b,c", "say \"hi\"" }, records[0]);
        Assert.Empty(records[1]);
        Assert.Equal(new[] { "x", "two\r\nlines" }, records[2]);
        Assert.Equal(new[] { "a", "b", "" }, trailing[0]);
        Assert.Equal(new[] { "c", "", "" }, trailing[1]);
        Assert.Equal(new[] { "a", "b" }, trailing[2]);
        Assert.Equal(new[] { "q", "" }, trailing[3]);
        Assert.Equal(2, data.Tables.Count);
        Assert.Equal("4", data.Tables[0].Rows[1][1]);
        Assert.Equal("k", data.Tables[1].Rows[0][0]);
    }
}
