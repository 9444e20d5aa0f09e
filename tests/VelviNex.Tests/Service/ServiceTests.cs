/*
 * Drives the service's HTTP routes and its SignalR hub through the tray client's own services,
 * against the fixture's in-memory server. SqlServerFixture supplies database credentials for those
 * calls. Each test builds a Process in memory, saves it as package bytes and uploads it, then
 * checks one area: download round-trips and signature refusals, parameter resolution, validation,
 * credential refusal, or a full job run whose prompt is answered from a hub event. The extern
 * alias keeps the tray assembly's types apart from same-named ones, and two polling helpers wait
 * for hub events and for jobs to finish.
 */
extern alias tray;
using System.Collections.Concurrent;
using System.Data;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using tray::VelviNex.BuildTool.Client.Tray;
using tray::VelviNex.BuildTool.Client.Tray.Services;
using tray::VelviNex.BuildTool.Client.Tray.Services.SignalR;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;
using Xunit;
using TrayCredentials = tray::VelviNex.BuildTool.Client.Contracts.FinancialsCredentials;

namespace VelviNex.Tests.Service;

/// <summary>
/// The service's routes and hub, called through the tray client's own services.
/// </summary>
[Collection("sql")]
public class ServiceTests
{
    private readonly SqlServerFixture _sql;
    private readonly ServiceFixture _service;
    private readonly ClientService _client;

    public ServiceTests(SqlServerFixture sql, ServiceFixture service)
    {
        _sql = sql;
        _service = service;
        _client = new ClientService(service.CreateClient());
    }

    /// <summary>
    /// Copies the SQL fixture's credentials field by field into the tray contract type. The
    /// defaults are the valid password and the DEMO company, so a caller overrides one argument to
    /// get a refusal.
    /// </summary>
    private TrayCredentials Credentials(string password = "Fin-Pass1", string companyCode = "DEMO")
    {
        var credentials = _sql.Credentials(password, companyCode);
        return new TrayCredentials { Server = credentials.Server, Database = credentials.Database, CompanyCode = credentials.CompanyCode, UserId = credentials.UserId, Password = credentials.Password };
    }

    /// <summary>
    /// The build callback shapes the process before it is packaged with the given (name, text)
    /// files. The package is disposed once saved, so only the bytes leave this method.
    /// </summary>
    private static async Task<byte[]> PackageAsync(Action<Process> build, params (string name, string text)[] files)
    {
        var process = new Process { Name = "Service Demo" };
        build(process);
        using var package = await Packages.CreateAsync(process, files);
        return await Packages.SaveAsync(package);
    }

    /// <summary>
    /// Greeting's prompt refers to $(PSFCompanyCode), Company takes its allowed values from
    /// companies.sql, and Secret is Hidden. Later tests expect Secret to be left out of the
    /// parameter list and refused as unknown for value lookup.
    /// </summary>
    private static Task<byte[]> ParameterPackageAsync() => PackageAsync(process =>
    {
        process.Parameters.Add(new Parameter { Name = "Greeting", Type = ParameterType.String, Prompt = "Greeting for $(PSFCompanyCode)", Default = "Hello" });
        process.Parameters.Add(new Parameter { Name = "Company", Type = ParameterType.Code, Prompt = "Company", Values = ExpressionValue<DataTable>.FromExpression(ExpressionType.SqlScript, "companies.sql") });
        process.Parameters.Add(new Parameter { Name = "Secret", Type = ParameterType.Hidden, Default = "hidden value" });
        process.Steps.Add(new Message { Title = "Say", Text = "$(Greeting) $(Company) $(Secret)" });
    }, ("companies.sql", "SELECT [COMPANYCODE], [NAME] FROM [M_COMPANY];"));

    [Fact]
    public async Task UploadedPackageDownloadsBackAndUnsignedOrTamperedUploadsAreRefused()
    {
        var saved = await ParameterPackageAsync();

        var id = await _client.UploadAsync(saved);
        var downloaded = await _client.DownloadAsync(id);
        // Returning null for signatures.json gives the unsigned case. Appending text to
        // companies.sql changes the content after signing, which the service reports as a
        // signature mismatch.
        var unsigned = await Assert.ThrowsAsync<HttpApiException>(() => _client.UploadAsync(Packages.Rewrite(saved, "signatures.json", _ => null)));
        var tampered = await Assert.ThrowsAsync<HttpApiException>(() => _client.UploadAsync(Packages.Rewrite(saved, "companies.sql", text => text + " -- changed")));
        var unknown = await Assert.ThrowsAsync<HttpApiException>(() => _client.DownloadAsync(Guid.NewGuid()));

        // The downloaded bytes must load back with the uploaded id as the process id, all three
        // parameters including the hidden one, and the SQL file.
        using var package = await BuildPackage.LoadAsync(new MemoryStream(downloaded), _ => false);
        Assert.Equal(id, package.Process.Id);
        Assert.Equal(3, package.Process.Parameters.Count);
        Assert.NotNull(package.Contents.Get("companies.sql"));
        Assert.Contains("not been signed", unsigned.Message);
        Assert.Contains("do not match its signature", tampered.Message);
        Assert.Contains("does not exist", unknown.Message);
    }

    [Fact]
    public async Task ParametersAndTheirAllowedValuesAreResolvedForTheCredentials()
    {
        var id = await _client.UploadAsync(await ParameterPackageAsync());

        var parameters = (await _client.GetParametersAsync(id, Credentials())).ToDictionary(p => p.Name);
        var values = await _client.GetParameterValuesAsync(id, "Company", Credentials());
        var unknown = await Assert.ThrowsAsync<HttpApiException>(() => _client.GetParameterValuesAsync(id, "Secret", Credentials()));

        // Only Greeting and Company come back, in that order. Greeting's prompt has
        // $(PSFCompanyCode) replaced by the credentials' company code, so it reads "Greeting for
        // DEMO".
        Assert.Equal(new[] { "Greeting", "Company" }, parameters.Keys);
        Assert.Equal("Greeting for DEMO", parameters["Greeting"].Prompt);
        Assert.Equal("Hello", parameters["Greeting"].Value);
        Assert.True(parameters["Company"].HasValues);
        // The test database yields one company row, so its two columns map to value DEMO and
        // description "Demo Company".
        var option = Assert.Single(values);
        Assert.Equal(("DEMO", "Demo Company"), (option.Value, option.Description));
        Assert.Contains("'Secret' does not exist", unknown.Message);
    }

    [Fact]
    public async Task ValidationRefusesMissingUnknownAndDisallowedValues()
    {
        var id = await _client.UploadAsync(await ParameterPackageAsync());
        Task ValidateAsync(Dictionary<string, object> values) => _client.ValidateAsync(id, values, Credentials());

        // A complete set passes even though Secret is not supplied.
        await ValidateAsync(new() { ["Greeting"] = "Hi", ["Company"] = "DEMO" });
        var missing = await Assert.ThrowsAsync<HttpApiException>(() => ValidateAsync(new() { ["Greeting"] = "Hi" }));
        var unknown = await Assert.ThrowsAsync<HttpApiException>(() => ValidateAsync(new() { ["Greeting"] = "Hi", ["Company"] = "DEMO", ["Other"] = "x" }));
        var disallowed = await Assert.ThrowsAsync<HttpApiException>(() => ValidateAsync(new() { ["Greeting"] = "Hi", ["Company"] = "ACME" }));

        // years.sql returns 2024 as a number while the value is supplied as the string "2024", so
        // this validation passes only if the two are treated as the same value.
        var numbered = await _client.UploadAsync(await PackageAsync(process => process.Parameters.Add(new Parameter { Name = "Year", Type = ParameterType.Code, Values = ExpressionValue<DataTable>.FromExpression(ExpressionType.SqlScript, "years.sql") }), ("years.sql", "SELECT 2024;")));
        await _client.ValidateAsync(numbered, new Dictionary<string, object> { ["Year"] = "2024" }, Credentials());

        Assert.Contains("have not been supplied: Company", missing.Message);
        Assert.Contains("Other is not valid", unknown.Message);
        Assert.Contains("invalid value (ACME)", disallowed.Message);
    }

    [Fact]
    public async Task EveryCallWithCredentialsRefusesAWrongPasswordOrAnUnknownCompany()
    {
        var id = await _client.UploadAsync(await ParameterPackageAsync());
        var values = new Dictionary<string, object> { ["Greeting"] = "Hi", ["Company"] = "DEMO" };

        // Each of the four credentialed calls runs once with a wrong password and once with an
        // unknown company. All eight must fail with the same message.
        foreach (var credentials in new[] { Credentials(password: "wrong"), Credentials(companyCode: "NONE") })
        {
            var calls = new Func<Task>[]
            {
                () => _client.GetParametersAsync(id, credentials),
                () => _client.GetParameterValuesAsync(id, "Company", credentials),
                () => _client.ValidateAsync(id, values, credentials),
                () => _client.InstallAsync(id, values, credentials),
            };
            foreach (var call in calls)
            {
                Assert.Contains("Credentials are invalid", (await Assert.ThrowsAsync<HttpApiException>(call)).Message);
            }
        }
    }

    [Fact]
    public async Task InstalledJobRunsAsksItsQuestionOverTheHubAndReportsItsTasksLogAndStatus()
    {
        // Collects every event published on the default PubSub hub, which is how the tray services
        // surface hub traffic.
        var events = new ConcurrentQueue<object>();
        var services = new ServiceCollection();
        // The handler factory routes the SignalR client's requests to the in-memory test server
        // instead of a network. Long polling keeps every exchange to plain HTTP requests that this
        // handler can carry.
        services.AddSignalRClient<IPackageStatusService, PackageStatusService>(builder => builder.WithUrl(new Uri(_service.Server.BaseAddress, "packagestatus"), options =>
        {
            options.HttpMessageHandlerFactory = _ => _service.Server.CreateHandler();
            options.Transports = HttpTransportType.LongPolling;
        }));
        await using var provider = services.BuildServiceProvider();
        var statusService = provider.GetRequiredService<IPackageStatusService>();
        var subscriber = new object();
        PubSub.Hub.Default.Subscribe<object>(subscriber, e =>
        {
            events.Enqueue(e);
            // Answers with Options[1], which is "Go" from the Buttons "Stop,Go". The reply is sent
            // synchronously inside the handler, and the service stores it in the Answer parameter
            // that the Tell step prints.
            if (e is JobMessagePromptEvent prompt)
            {
                _client.SendMessageResponseAsync(prompt.JobId, prompt.Message.Id, prompt.Message.Options[1]).GetAwaiter().GetResult();
            }
        });
        await statusService.StartAsync();
        // Waiting for ConnectedEvent before any upload means the job events published later reach
        // the queue.
        await WaitForAsync(() => events.OfType<ConnectedEvent>().Any());

        var id = await _client.UploadAsync(await PackageAsync(process =>
        {
            process.Parameters.Add(new Parameter { Name = "Name", Type = ParameterType.String });
            process.Steps.Add(new Message { Title = "Ask", Text = "Go on, $(Name)?", Buttons = "Stop,Go", Result = ExpressionValue<string>.FromExpression(ExpressionType.Parameter, "Answer") });
            process.Steps.Add(new Message { Title = "Tell", Text = "Answer was $(Answer)" });
        }));
        // A PowerShell step with a nonexistent script path is expected to end the job with Error
        // status.
        var failing = await _client.UploadAsync(await PackageAsync(process => process.Steps.Add(new PowerShell { Title = "Fails", Path = "/no/such/script.ps1" })));
        var jobId = await _client.InstallAsync(id, new Dictionary<string, object> { ["Name"] = "Ann" }, Credentials());
        var failedJobId = await _client.InstallAsync(failing, new Dictionary<string, object>(), Credentials());
        var job = await WaitForJobAsync(jobId);
        var failedJob = await WaitForJobAsync(failedJobId);
        var log = await _client.GetJobLogAsync(jobId);
        var jobs = await _client.GetJobsAsync();
        var unknown = await Assert.ThrowsAsync<HttpApiException>(() => _client.GetJobAsync(Guid.NewGuid()));
        // The client is stopped and the subscriber removed before asserting, so no further events
        // are added while the queue is inspected.
        await statusService.StopAsync();
        PubSub.Hub.Default.Unsubscribe(subscriber);

        Assert.Equal(StatusResult.Success, job.Status);
        Assert.Equal(new[] { "Ask", "Tell" }, job.Tasks.Select(t => t.Name));
        Assert.All(job.Tasks, t => Assert.Equal(StatusResult.Success, t.Status));
        Assert.Contains("Answer was Go", log);
        Assert.Equal(StatusResult.Error, failedJob.Status);
        Assert.Contains(jobs, j => j.Id == jobId);
        Assert.Contains("does not exist", unknown.Message);
        Assert.Contains(events, e => e is JobCreatedEvent created && created.Job.Id == jobId);
        Assert.Contains(events, e => e is JobUpdatedEvent updated && updated.Job.Id == jobId && updated.Job.Status == StatusResult.Success);
        Assert.Contains(events, e => e is JobLogMessageEvent line && line.JobId == jobId && line.LogMessage.Contains("Answer was Go"));
        // The prompt content shows $(Name) replaced by the installed value "Ann".
        Assert.Contains(events, e => e is JobMessagePromptEvent prompt && prompt.JobId == jobId && prompt.Message.Content == "Go on, Ann?");
    }

    /// <summary>
    /// Polls the job until its status is Success or Error and returns the last job fetched.
    /// </summary>
    private async Task<tray::VelviNex.BuildTool.Client.Contracts.Job> WaitForJobAsync(Guid jobId)
    {
        tray::VelviNex.BuildTool.Client.Contracts.Job job = null;
        await WaitForAsync(async () => (job = await _client.GetJobAsync(jobId)).Status is StatusResult.Success or StatusResult.Error);
        return job;
    }

    private static Task WaitForAsync(Func<bool> condition) => WaitForAsync(() => Task.FromResult(condition()));

    /// <summary>
    /// The condition is checked before each wait. After 300 failed waits of 100 ms, about 30
    /// seconds, the next false check fails the test.
    /// </summary>
    private static async Task WaitForAsync(Func<Task<bool>> condition)
    {
        for (var tries = 0; !await condition(); tries++)
        {
            Assert.True(tries < 300, "Timed out waiting.");
            await Task.Delay(100);
        }
    }
}
