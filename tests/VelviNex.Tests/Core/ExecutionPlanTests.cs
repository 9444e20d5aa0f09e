/*
 * Builds processes in memory, plans them with Packages.NoDatabase, and checks how ExecutionPlan
 * runs them. The tests cover which tasks it creates, how $(name) placeholders and expression
 * values resolve, and how outputs reach the values dictionary. They also check that it masks
 * passwords in the log, stops at the first failing step, and refuses a required parameter that has
 * no value.
 */
using System.Data;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;
using Xunit;

namespace VelviNex.Tests.Core;

public class ExecutionPlanTests
{
    /// <summary>
    /// Shorthand for an expression of type Parameter. Used as an output, it writes the step's
    /// result into the values dictionary under name.
    /// </summary>
    private static ExpressionValue<T> Parameter<T>(string name) => ExpressionValue<T>.FromExpression(ExpressionType.Parameter, name);

    [Fact]
    public async Task PlanRunsMessageExecuteAndPowerShellStepsResolvingValues()
    {
        var process = new Process { Name = "Demo" };
        process.Parameters.Add(new Parameter { Name = "Name", Type = ParameterType.String });
        // Text fills $(Name) from values and $(PackageName) from the process name Demo.
        // buttons.ps1 outputs 'Go,Stop', and the first button, Go, becomes "answer".
        process.Steps.Add(new Message
        {
            Title = "Greet",
            Text = "Hello $(Name), package $(PackageName)",
            Buttons = ExpressionValue<string>.FromExpression(ExpressionType.PowerShell, "buttons.ps1"),
            Result = Parameter<string>("answer")
        });
        // A disabled step gets no task, so the task titles skip Never and later indexes move up;
        // for example, the Files step is Tasks[3].
        process.Steps.Add(new Message { Title = "Never", Text = "hidden", IsEnabled = false });
        // Runs /bin/sh, so this test needs a Unix host. Exit code 3 is stored as an int in "code"
        // and still leaves the step at Success.
        process.Steps.Add(new Execute { Title = "Exit", Path = "/bin/sh", Arguments = "-c \"exit 3\"", ExitCode = Parameter<int>("code") });
        // One script output object feeds three outputs: the DataSet; its first table, which is the
        // same instance as Assert.Same checks; and a scalar, the first column of the first row,
        // "Hi World".
        var script = new PowerShell
        {
            Title = "Script",
            Path = "scripts/table.ps1",
            Results = Parameter<DataSet>("results"),
            TableResult = Parameter<DataTable>("table"),
            ScalarResult = Parameter<object>("scalar")
        };
        // Step parameter values get $(Name) substitution too, so the script's param block receives
        // Greeting as "Hi World".
        script.Parameters.Add(new ParameterValue { Name = "Greeting", Value = "Hi $(Name)" });
        process.Steps.Add(script);
        // A File expression gives the packaged file's contents, logged here as the message text. A
        // FilePath expression gives the file's package path, which is stored as "path".
        process.Steps.Add(new Message
        {
            Title = "Files",
            Text = ExpressionValue<string>.FromExpression(ExpressionType.File, "notes.txt"),
            Buttons = ExpressionValue<string>.FromExpression(ExpressionType.FilePath, "notes.txt"),
            Result = Parameter<string>("path")
        });
        // A Parameter expression reads Name from values and is logged as Parameter 'Text' =
        // 'World'. A Context expression reads TaskName, which is the step title Context.
        process.Steps.Add(new Message
        {
            Title = "Context",
            Text = ExpressionValue<string>.FromExpression(ExpressionType.Parameter, "Name"),
            Buttons = ExpressionValue<string>.FromExpression(ExpressionType.Context, "TaskName"),
            Result = Parameter<string>("task")
        });
        using var package = await Packages.CreateAsync(process,
            ("buttons.ps1", "'Go,Stop'"),
            ("scripts/table.ps1", "param($Greeting)\n[PSCustomObject]@{ Text = $Greeting; Count = 2 }"),
            ("notes.txt", "note text"));
        var values = new Dictionary<string, object> { ["Name"] = "World" };

        // NoDatabase points at loopback port 1 with a NONE database, so every step here runs
        // without a SQL server.
        using var plan = await Packages.PlanAsync(package, Packages.NoDatabase, values);
        var results = await plan.ExecuteAsync();

        Assert.Equal(StatusResult.Success, results.Status);
        Assert.Equal(new[] { "Greet", "Exit", "Script", "Files", "Context" }, plan.Tasks.Select(t => t.Definition.Title));
        Assert.All(results.Steps, s => Assert.Equal(StatusResult.Success, s.Status));
        Assert.Contains("Hello World, package Demo", plan.Tasks[0].Result.Log);
        Assert.Equal("Go", values["answer"]);
        Assert.Equal(3, values["code"]);
        var table = (DataTable)values["table"];
        Assert.Equal("Hi World", table.Rows[0]["Text"]);
        Assert.Same(table, ((DataSet)values["results"]).Tables[0]);
        Assert.Equal("Hi World", values["scalar"]);
        Assert.Contains("note text", plan.Tasks[3].Result.Log);
        Assert.Equal("notes.txt", values["path"]);
        Assert.Equal("Context", values["task"]);
        Assert.Contains("Parameter 'Text' = 'World'", plan.Tasks[4].Result.Log);
    }

    [Fact]
    public async Task PasswordsAreMaskedInTheLogAndUnknownNamesResolveToNothing()
    {
        var process = new Process();
        process.Parameters.Add(new Parameter { Name = "Secret", Type = ParameterType.Password });
        // The text uses a Password parameter, so its whole resolved value, pw= included, is logged
        // as ten asterisks even though the secret has seven characters. $(Unknown) adds nothing.
        process.Steps.Add(new Message { Title = "Login", Text = "pw=$(Secret)$(Unknown)" });
        using var package = await Packages.CreateAsync(process);

        using var plan = await Packages.PlanAsync(package, Packages.NoDatabase, new Dictionary<string, object> { ["Secret"] = "hunter2" });
        await plan.ExecuteAsync();

        var log = plan.Tasks[0].Result.Log;
        Assert.Contains("Parameter 'Text' = '**********'", log);
        Assert.DoesNotContain("hunter2", log);
    }

    [Fact]
    public async Task RunStopsAtTheFirstFailingStep()
    {
        var process = new Process();
        process.Steps.Add(new PowerShell { Title = "Fails", Path = "fail.ps1" });
        process.Steps.Add(new Message { Title = "After", Text = "not reached" });
        // Write-Error fails the step, but the script keeps running, so the warning after it also
        // reaches the log. The plan then stops, leaving After with status None and only one step
        // result.
        using var package = await Packages.CreateAsync(process, ("fail.ps1", "Write-Error 'broken'; Write-Warning 'went on'"));

        using var plan = await Packages.PlanAsync(package, Packages.NoDatabase, new Dictionary<string, object>());
        var results = await plan.ExecuteAsync();

        Assert.Equal(StatusResult.Error, results.Status);
        Assert.Equal(StatusResult.Error, Assert.Single(results.Steps).Status);
        Assert.Contains("broken", plan.Tasks[0].Result.Log);
        Assert.Contains("went on", plan.Tasks[0].Result.Log);
        Assert.Equal(StatusResult.None, plan.Tasks[1].Result.Status);
    }

    [Fact]
    public async Task MissingRequiredParameterIsRefusedWhileHiddenOnesAreNot()
    {
        var process = new Process();
        process.Parameters.Add(new Parameter { Name = "Hidden", Type = ParameterType.Hidden });
        process.Parameters.Add(new Parameter { Name = "Required", Type = ParameterType.String });
        using var package = await Packages.CreateAsync(process);

        // Hidden has no value and is accepted. Required given an empty string counts as missing,
        // so BuildAsync throws before any step runs and names the parameter in quotes.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Packages.PlanAsync(package, Packages.NoDatabase, new Dictionary<string, object> { ["Required"] = "" }));

        Assert.Contains("'Required'", error.Message);
    }
}
