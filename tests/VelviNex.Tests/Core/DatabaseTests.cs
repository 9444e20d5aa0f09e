/*
 * Runs DatabaseAccess and the Udi, Workflow and SqlScript steps against the SQL fixture, checking
 * step status, log text and the rows left behind. Each step test puts one step in a fresh Process
 * through RunAsync, plans it with the fixture's credentials and reads the first task's log. The
 * fixture's database lasts across the collection, so tests that load twice assert on final row
 * counts, which shows a reload replaces rows instead of adding to them.
 */
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using VelviNex.BuildTool.Client.Service.Models;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.EventEngine;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;
using Xunit;
using File = System.IO.File;

namespace VelviNex.Tests.Core;

/// <summary>
/// Every class in the "sql" collection shares one SqlServerFixture, and xUnit runs a collection's
/// tests one after another, so settings written here are still present for later tests.
/// </summary>
[Collection("sql")]
public class DatabaseTests
{
    private readonly SqlServerFixture _sql;

    public DatabaseTests(SqlServerFixture sql)
    {
        _sql = sql;
    }

    /// <summary>
    /// Reading this property creates a new DatabaseAccess each time, with the fixture's default
    /// DEMO company and FINANCIALS database.
    /// </summary>
    private DatabaseAccess Database => new(_sql.Credentials());

    /// <summary>
    /// Builds an NVARCHAR(260) parameter. A null value becomes DBNull.Value because ADO.NET treats
    /// a null Value as a missing parameter, not as SQL NULL. The cast to object lets ?? combine a
    /// string with DBNull.
    /// </summary>
    private static SqlParameter Text(string name, string value) => new(name, SqlDbType.NVarChar, 260) { Value = (object)value ?? DBNull.Value };

    /// <summary>
    /// Puts one step in a new Process, packs the text files, plans with an empty value dictionary,
    /// runs the plan, and returns the overall status with the log of the only task.
    /// </summary>
    private async Task<(StatusResult status, string log)> RunAsync(Step step, params (string name, string text)[] files)
    {
        var process = new Process();
        process.Steps.Add(step);
        using var package = await Packages.CreateAsync(process, files);
        using var plan = await Packages.PlanAsync(package, _sql.Credentials(), new Dictionary<string, object>());
        var results = await plan.ExecuteAsync();
        return (results.Status, plan.Tasks[0].Result.Log);
    }

    [Fact]
    public async Task DatabaseAccessReadsSettingsRowsAndChecksDatabaseAndCompany()
    {
        var database = Database;

        Assert.Equal("8.1", await database.GetSettingAsync("SYSTEM", "VERSION"));
        // The same setting gives GBP when a company is named and EUR when only the database is
        // named, so the extra arguments select a more specific seeded row.
        Assert.Equal("GBP", await database.GetSettingAsync("GENERAL", "CURRENCY", "FINANCIALS", "DEMO"));
        Assert.Equal("EUR", await database.GetSettingAsync("GENERAL", "CURRENCY", "FINANCIALS"));
        await database.EnsureFinancialsDatabaseExistsAsync("FINANCIALS", "DEMO");
        // An unknown database, or a known database with an unknown company, raises
        // BuildProcessException, and its message quotes the missing name, such as 'NODB'.
        Assert.Contains("'NODB'", (await Assert.ThrowsAsync<BuildProcessException>(() => database.EnsureFinancialsDatabaseExistsAsync("NODB"))).Message);
        Assert.Contains("'NOPE'", (await Assert.ThrowsAsync<BuildProcessException>(() => database.EnsureFinancialsDatabaseExistsAsync("FINANCIALS", "NOPE"))).Message);
        // The parameter is lowercase demo but matches DEMO, so this assert relies on the
        // comparison being case-insensitive.
        Assert.Equal("Demo Company", await database.ExecuteScalarAsync<string>("SELECT [NAME] FROM [M_COMPANY] WHERE [COMPANYCODE]=@Code", parameters: Text("@Code", "demo")));
        // Two statements in one batch come back as two tables in order. The second statement reads
        // PSFSYSTEM by a three-part name from the FINANCIALS connection.
        var data = await database.ExecuteDataSetAsync("SELECT [COMPANYCODE] FROM [M_COMPANY]; SELECT TOP 1 [NAME] FROM [PSFSYSTEM]..[M_DATABASE] WITH(NOLOCK);");
        Assert.Equal(new object[] { "DEMO", "FINANCIALS" }, new[] { data.Tables[0].Rows[0][0], data.Tables[1].Rows[0][0] });
        Assert.True(await database.RecordExistsAsync("M_COMPANY", "[COMPANYCODE]=@Code", parameters: Text("@Code", "DEMO")));
        Assert.False(await database.RecordExistsAsync("M_COMPANY", "[COMPANYCODE]=@Code", parameters: Text("@Code", "NONE")));
        // Explicit credentials with a wrong password must surface as the driver's own
        // SqlException, because ThrowsAsync requires that exact type.
        await Assert.ThrowsAsync<SqlException>(() => database.ExecuteScalarAsync("SELECT 1", "FINANCIALS", new SqlCredentials("FINUSER", "wrong")));
    }

    /// <summary>
    /// Builds one CRLF-ended CSV line with fields columns: first, then fields-1 copies of value.
    /// For example, Row(3, "X", "1") gives "X,1,1\r\n".
    /// </summary>
    private static string Row(int fields, string first, string value) =>
        string.Join(",", new[] { first }.Concat(Enumerable.Repeat(value, fields - 1))) + "\r\n";

    [Fact]
    public async Task UdiStepLoadsElementAndJournalRowsReplacingTheFormsOldRows()
    {
        // Two tables split by a blank line. The first holds two 32-field element rows. The second
        // holds a 16-field row and a 15-field row whose added trailing comma makes CsvReader read
        // 16 fields with an empty last one.
        var udf = Row(32, "X", "1") + Row(32, "X", "2") + "\r\n" + Row(16, "X", "J") + Row(15, "X", "K").Replace("\r\n", ",\r\n");
        var step = new Udi { Title = "UDI", Database = "FINANCIALS", Path = "forms" };

        // The identical form is loaded twice and must still leave two element rows, not four. The
        // 31-field file fails with a field-count message.
        var first = await RunAsync(step, ("forms/Invoice.udf", udf));
        var second = await RunAsync(step, ("forms/Invoice.udf", udf));
        var bad = await RunAsync(step, ("forms/Invoice.udf", Row(31, "X", "1")));

        Assert.Equal((StatusResult.Success, StatusResult.Success, StatusResult.Error), (first.status, second.status, bad.status));
        // Rows are counted by FORMNAME Invoice, which is the packaged file name without its .udf
        // extension.
        Assert.Equal(2, await Database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [D_UDIELEMENT] WHERE [FORMNAME]=@Form", parameters: Text("@Form", "Invoice")));
        Assert.Equal(2, await Database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [D_UDIJNLFMT] WHERE [FORMNAME]=@Form AND [DESCRIPTION] IN ('J','K')", parameters: Text("@Form", "Invoice")));
        Assert.Contains("do not match", bad.log);
    }

    [Fact]
    public async Task WorkflowStepCopiesIntoTheConfiguredFolderAndFailsWithoutOne()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var step = new Workflow { Title = "Workflow", Path = "wf" };
        (string, string)[] files = { ("wf/Approve.xoml", "<Workflow />"), ("wf/Approve.rules", "<Rules />") };
        // Replaces the WORKFLOW_ENGINE settings with one SOURCE_DIR row. When path is null, the
        // INSERT's WHERE @Path IS NOT NULL inserts nothing, so the setting disappears altogether.
        async Task SetFolderAsync(string path) => await Database.ExecuteAsync(
            "DELETE FROM [PSFSYSTEM]..[PSF_SETTINGS] WHERE [SETTINGCLASS]=@Class; INSERT INTO [PSFSYSTEM]..[PSF_SETTINGS]([SETTINGCLASS],[SETTING],[SETTINGVALUE]) SELECT @Class, @Setting, @Path WHERE @Path IS NOT NULL;",
            parameters: new[] { Text("@Class", "WORKFLOW_ENGINE"), Text("@Setting", "SOURCE_DIR"), Text("@Path", path) });

        await SetFolderAsync(folder);
        var copied = await RunAsync(step, files);
        // This folder under the temp directory is never created, which drives the step into its
        // "does not exist" branch.
        await SetFolderAsync(Path.Combine(folder, "missing"));
        var missingFolder = await RunAsync(step, files);
        // Removing the setting altogether produces the "has not been configured" log.
        await SetFolderAsync(null);
        var noSetting = await RunAsync(step, files);

        Assert.Equal(StatusResult.Success, copied.status);
        Assert.Equal("<Rules />", File.ReadAllText(Path.Combine(folder, "Approve.rules")));
        Assert.True(File.Exists(Path.Combine(folder, "Approve.xoml")));
        Assert.Contains("does not exist", missingFolder.log);
        Assert.Contains("has not been configured", noSetting.log);
    }

    [Fact]
    public async Task SqlScriptStepAndExpressionReturnTheScriptsRows()
    {
        var process = new Process();
        // The Results expression of type Parameter stores the script's DataSet under "rows" in the
        // dictionary passed to PlanAsync.
        process.Steps.Add(new SqlScript { Title = "Query", Path = "sql", Results = ExpressionValue<DataSet>.FromExpression(ExpressionType.Parameter, "rows") });
        // Buttons is an SqlScript expression over the packaged file, so its text is the query's
        // first column, Demo Company. Result takes the first button, which is the whole name
        // because the name has no comma.
        process.Steps.Add(new Message
        {
            Title = "Scalar",
            Buttons = ExpressionValue<string>.FromExpression(ExpressionType.SqlScript, "sql/company.sql"),
            Result = ExpressionValue<string>.FromExpression(ExpressionType.Parameter, "name")
        });
        using var package = await Packages.CreateAsync(process, ("sql/company.sql", "SELECT [NAME], [COMPANYCODE] FROM [M_COMPANY];"));
        var values = new Dictionary<string, object>();

        // values serves as both input and output: after the run, the plan has written "rows" and
        // "name" into it.
        using var plan = await Packages.PlanAsync(package, _sql.Credentials(), values);
        var results = await plan.ExecuteAsync();

        Assert.Equal(StatusResult.Success, results.Status);
        Assert.Equal("DEMO", ((DataSet)values["rows"]).Tables[0].Rows[0]["COMPANYCODE"]);
        Assert.Equal("Demo Company", values["name"]);
    }

    [Fact]
    public async Task EventRulesLoadIntoTheDatabaseAndUpdateOnReload()
    {
        // The rule's File names a packaged entry holding encrypted text. The rule set refers to
        // its rule by the rule's Name.
        const string xml = """
            <Rules>
              <StandardRules>
                <Rule>
                  <Name>Nightly Post</Name><Enabled>true</Enabled><File>rules/post.rul</File>
                  <RuntimeParams><RuntimeParam><Variable_Name>PERIOD</Variable_Name><Prompt>Period</Prompt><Data_Type>1</Data_Type></RuntimeParam></RuntimeParams>
                </Rule>
              </StandardRules>
              <StandardRuleSets>
                <RuleSet><Name>Month End</Name><Enabled>true</Enabled><Rule>Nightly Post</Rule></RuleSet>
              </StandardRuleSets>
            </Rules>
            """;
        var process = new Process();
        // The package stores the rule text encrypted. The value stored in D_RULETEXT is checked by
        // decrypting it back to the same words.
        using var package = await Packages.CreateAsync(process, ("rules/post.rul", RuleEncryption.EncryptRuleText("post journals")));
        var credentials = _sql.Credentials();

        // The schema loads twice, each time freshly deserialized and with a new BuildContext, to
        // show that a second load leaves a single rule row.
        for (var load = 0; load < 2; load++)
        {
            var rules = (XmlRulesSchema)new XmlSerializer(typeof(XmlRulesSchema)).Deserialize(new StringReader(xml));
            using var context = new BuildContext(package, new ServiceEnvironment(new Dictionary<string, object>(), new DatabaseAccess(credentials), credentials));
            await rules.LoadAsync(context);
        }

        var database = Database;
        // Exactly one M_RULE row after two loads means the second load did not add a duplicate.
        Assert.Equal(1, await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [M_RULE] WHERE [NAME]=@Name", parameters: Text("@Name", "Nightly Post")));
        var text = await database.ExecuteScalarAsync<string>("SELECT [RULE_TEXT] FROM [D_RULETEXT] WHERE [RULE_ID]=(SELECT [ID] FROM [M_RULE] WHERE [NAME]=@Name)", parameters: Text("@Name", "Nightly Post"));
        Assert.Equal("post journals", RuleEncryption.DecryptRuleText(text));
        // This query has no filter, so the assert relies on PERIOD being the first row of
        // D_RULE_PARAMS.
        Assert.Equal("PERIOD", await database.ExecuteScalarAsync<string>("SELECT [VARIABLE_NAME] FROM [D_RULE_PARAMS]"));
        // The rule set's ID is looked up in M_RULE, so rule sets live in that table too. One
        // L_RULESET row means the set's single Rule entry was linked once.
        Assert.Equal(1, await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [L_RULESET] WHERE [RULESET_ID]=(SELECT [ID] FROM [M_RULE] WHERE [NAME]=@Name)", parameters: Text("@Name", "Month End")));
    }
}
