/*
 * Exposes HTTP endpoints for package files and installs. Download and upload go straight through
 * the package store, while install, parameter validation and parameter listing first pass the
 * caller's credentials to the access check and throw if it fails. Parameter work builds a
 * BuildContext over the package with database access made from those credentials, so prompts,
 * defaults and allowed values are resolved by evaluating the package's expressions. Install
 * validates and completes the parameters before handing the request to the installation queue,
 * then returns the job id the request holds afterwards.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Models;
using VelviNex.BuildTool.Client.Service.Services;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Execution;
using VelviNex.BuildTool.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Parameter = VelviNex.BuildTool.Client.Contracts.Parameter;

namespace VelviNex.BuildTool.Client.Service.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class PackageController : ControllerBase
    {
        private readonly Microsoft.Extensions.Logging.ILogger<PackageController> _logger;
        private readonly IAuthentication _authentication;
        /// <summary>
        /// Every endpoint except Upload reads packages from this store by id; Upload adds to it.
        /// </summary>
        private readonly IPackageStore _packageStore;
        private readonly IPackageInstallationQueue _packageQueue;

        public PackageController(Microsoft.Extensions.Logging.ILogger<PackageController> logger, IAuthentication authentication, IPackageStore packageStore, IPackageInstallationQueue packageQueue)
        {
            // All four dependencies are required, so a missing registration fails when the
            // controller is built rather than part way through a request.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _authentication = authentication ?? throw new ArgumentNullException(nameof(authentication));
            _packageStore = packageStore ?? throw new ArgumentNullException(nameof(packageStore));
            _packageQueue = packageQueue ?? throw new ArgumentNullException(nameof(packageQueue));
        }

        [HttpGet("{packageId}")]
        public async Task<FileStreamResult> Download(Guid packageId, CancellationToken cancellationToken = default(CancellationToken))
        {
            _logger.LogInformation("Package requested: {PackageId}", packageId);

            var package = await _packageStore.GetAsync(packageId, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Package validated: {ProcessName} ({ProcessId})", package.Process.Name, package.Process.Id);

            // The local is cleared once FileStreamResult owns the stream, so the finally block
            // disposes it only when saving or building the result throws.
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream();
                await package.SaveAsync(stream, cancellationToken).ConfigureAwait(false);
                // Rewinds after writing; without this the response would start reading at the end
                // and send no bytes.
                stream.Position = 0;
                var result = new FileStreamResult(stream, "application/octet-stream");
                stream = null;
                return result;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        [HttpPut]
        [DisableRequestSizeLimit]
        public async Task<Guid> Upload(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Lets code that reads Request.Body synchronously run during this request, since the
            // server rejects synchronous body reads while the flag is off. If the feature is
            // absent the setting is left alone.
            var syncIOFeature = HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpBodyControlFeature>();
            if (syncIOFeature != null)
            {
                syncIOFeature.AllowSynchronousIO = true;
            }

            // ContentLength is nullable, so a body sent without a length header is logged with an
            // empty size.
            _logger.LogInformation("Package received: {PackageSize} byte(s)", Request.ContentLength);

            // The package is parsed straight from the request body; the second argument is a
            // predicate that returns false for every input.
            var package = await BuildPackage.LoadAsync(Request.Body, _ => false, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Package validated: {ProcessName} ({ProcessId})", package.Process.Name, package.Process.Id);

            await _packageStore.AddAsync(package, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Package added to store: {ProcessId}.abp", package.Process.Id);
            // The id returned is the package's process id, the same value logged as the stored
            // file's name.
            return package.Process.Id;
        }

        [HttpPost]
        public async Task<Guid> Install([FromBody] InstallPackageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A failed check throws before the package is even loaded.
            var authResult = await _authentication.CheckAccessAsync(request.Credentials, cancellationToken).ConfigureAwait(false);
            if (!authResult)
            {
                throw new InvalidOperationException("Credentials are invalid or you do not have sufficient access to install updates.");
            }

            var package = await _packageStore.GetAsync(request.PackageId, cancellationToken).ConfigureAwait(false);

            // The display name is the process name, or the package id when the name is empty, plus
            // the version in parentheses when present; name Payroll with version 2.1 gives Payroll
            // (2.1). Any PackageName sent by the client is overwritten.
            var packageName = string.IsNullOrEmpty(package.Process.Name)
                ? request.PackageId.ToString()
                : package.Process.Name;
            if (!string.IsNullOrEmpty(package.Process.Version))
            {
                packageName += " (" + package.Process.Version + ")";
            }

            request.PackageName = packageName;

            // Validation also adds the resolved hidden parameter values to request.Parameters, so
            // the queued request carries them.
            await ValidateParametersAsync(package, request.Parameters, request.Credentials, cancellationToken).ConfigureAwait(false);

            await _packageQueue.QueueAsync(request, cancellationToken).ConfigureAwait(false);
            // JobId is excluded from JSON, so this returns whatever value it holds once QueueAsync
            // has completed.
            return request.JobId;
        }

        /// <summary>
        /// Rejects missing, unknown or disallowed values, then adds the hidden parameters' resolved
        /// defaults to the caller's dictionary.
        /// </summary>
        private static async Task ValidateParametersAsync(BuildPackage package, Dictionary<string, string> parameterValues, FinancialsCredentials credentials, CancellationToken cancellationToken)
        {
            // Lazy query that Any and Join each enumerate. A non-hidden parameter counts as
            // missing when its name is absent or its value is empty; with a visible Region and a
            // hidden Key and no values supplied, only Region is reported.
            var missingParameters = package.Process.Parameters
                .Where(p => p.Type != ParameterType.Hidden)
                .Where(p => !parameterValues.TryGetValue(p.Name, out var value) || string.IsNullOrEmpty(value))
                .Select(p => p.Name);

            if (missingParameters.Any())
            {
                throw new InvalidOperationException("One or more parameter values have not been supplied: " + string.Join(",", missingParameters));
            }

            // Expressions are evaluated with an empty dictionary and with database access built
            // from the caller's credentials.
            using (var context = new BuildContext(package, new ServiceEnvironment(new Dictionary<string, object>(), new DatabaseAccess(credentials), credentials)))
            {
                foreach (var parameterValue in parameterValues)
                {
                    // Names match exactly with ordinal comparison. A supplied value for a hidden
                    // parameter is rejected, which also keeps the later Add from meeting a key
                    // that already exists.
                    var parameter = package.Process.Parameters.FirstOrDefault(p => p.Name == parameterValue.Key);
                    if (parameter is null || parameter.Type == ParameterType.Hidden)
                    {
                        throw new InvalidOperationException("The parameter " + parameterValue.Key + " is not valid for this package.");
                    }

                    // Only expression-backed value lists are checked; every other supplied value
                    // has already passed the non-empty check above.
                    if (parameter.Values.IsExpression)
                    {
                        var allowedValues = await context.ResolveValueAsync<System.Data.DataTable>("Allowed Values", parameter.Values, null, false, cancellationToken).ConfigureAwait(false);
                        // The value must equal, by ordinal string comparison, the first column of
                        // some row converted to text. A null table makes the nullable result null,
                        // which GetValueOrDefault turns into false and so into a rejection.
                        if (!(allowedValues?.Rows.Cast<System.Data.DataRow>().Any(r => object.Equals(Conversion.ToString(r[0]), parameterValue.Value))).GetValueOrDefault())
                        {
                            throw new InvalidOperationException($"The parameter {parameterValue.Key} has an invalid value ({parameterValue.Value}).");
                        }
                    }
                }

                // Runs after validation so the added hidden values are not themselves rejected as
                // hidden; each default is resolved through the same context.
                foreach (var parameter in package.Process.Parameters.Where(p => p.Type == ParameterType.Hidden))
                {
                    var value = await context.ResolveValueAsync<string>("Default Value", parameter.Default, null, false, cancellationToken).ConfigureAwait(false);
                    parameterValues.Add(parameter.Name, Conversion.ToString(value));
                }
            }
        }

        /// <summary>
        /// Performs the same checks as Install, including adding hidden values to the request's
        /// parameters, but queues nothing and returns no value.
        /// </summary>
        [HttpPost("validate_parameters")]
        public async Task ValidateParameters([FromBody] InstallPackageRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var authResult = await _authentication.CheckAccessAsync(request.Credentials, cancellationToken).ConfigureAwait(false);
            if (!authResult)
            {
                throw new InvalidOperationException("Credentials are invalid or you do not have sufficient access to install updates.");
            }

            var package = await _packageStore.GetAsync(request.PackageId, cancellationToken).ConfigureAwait(false);

            var packageName = string.IsNullOrEmpty(package.Process.Name)
                ? request.PackageId.ToString()
                : package.Process.Name;
            if (!string.IsNullOrEmpty(package.Process.Version))
            {
                packageName += " (" + package.Process.Version + ")";
            }

            request.PackageName = packageName;

            await ValidateParametersAsync(package, request.Parameters, request.Credentials, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses POST because the credentials travel in the body; they drive both the access check
        /// and the database access used to resolve prompts and defaults.
        /// </summary>
        [HttpPost("{packageId}/parameters")]
        public async Task<ICollection<Parameter>> GetParameters(Guid packageId, [FromBody] FinancialsCredentials credentials, CancellationToken cancellationToken = default(CancellationToken))
        {
            var authResult = await _authentication.CheckAccessAsync(credentials, cancellationToken).ConfigureAwait(false);
            if (!authResult)
            {
                throw new InvalidOperationException("Credentials are invalid or you do not have sufficient access to install updates.");
            }

            _logger.LogInformation("Parameters requested: {PackageId}", packageId);

            var package = await _packageStore.GetAsync(packageId, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Package loaded: {ProcessName} ({ProcessId})", package.Process.Name, package.Process.Id);

            var parameters = new List<Parameter>();
            using (var context = new BuildContext(package, new ServiceEnvironment(new Dictionary<string, object>(), new DatabaseAccess(credentials), credentials)))
            {
                // Hidden parameters are left out, matching Install, which rejects values supplied
                // for them.
                foreach (var parameter in package.Process.Parameters.Where(p => p.Type != ParameterType.Hidden))
                {
                    var prompt = await context.ResolveValueAsync<string>("Prompt", parameter.Prompt, null, false, cancellationToken).ConfigureAwait(false);
                    var defaultValue = await context.ResolveValueAsync<string>("Default Value", parameter.Default, null, false, cancellationToken).ConfigureAwait(false);

                    // The resolved default is returned as Value. HasValues marks parameters whose
                    // allowed values come from an expression, the ones GetParameterValues can list
                    // and Install checks against.
                    parameters.Add(new Parameter
                    {
                        Name = parameter.Name,
                        Type = parameter.Type,
                        Prompt = prompt,
                        Value = defaultValue,
                        HasValues = parameter.Values.IsExpression
                    });
                }
            }

            _logger.LogInformation("{ParameterCount} parameters loaded.", parameters.Count);
            return parameters;
        }

        [HttpPost("{packageId}/parameter_values/{parameterName}")]
        public async Task<ICollection<ParameterValueOption>> GetParameterValues(Guid packageId, string parameterName, [FromBody] FinancialsCredentials credentials, CancellationToken cancellationToken = default(CancellationToken))
        {
            var authResult = await _authentication.CheckAccessAsync(credentials, cancellationToken).ConfigureAwait(false);
            if (!authResult)
            {
                throw new InvalidOperationException("Credentials are invalid or you do not have sufficient access to install updates.");
            }

            _logger.LogInformation("Parameter values requested: {PackageId}", packageId);

            var package = await _packageStore.GetAsync(packageId, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Package loaded: {ProcessName} ({ProcessId})", package.Process.Name, package.Process.Id);

            var valueOptions = new List<ParameterValueOption>();
            using (var context = new BuildContext(package, new ServiceEnvironment(new Dictionary<string, object>(), new DatabaseAccess(credentials), credentials)))
            {
                // A hidden parameter is reported as not existing, so its allowed values cannot be
                // listed here.
                var parameter = package.Process.Parameters.FirstOrDefault(p => p.Type != ParameterType.Hidden && p.Name == parameterName);
                if (parameter is null)
                {
                    throw new InvalidOperationException($"The parameter name '{parameterName}' does not exist in package '{packageId}'.");
                }
                
                // A parameter without an expression list yields an empty collection rather than an
                // error.
                if(parameter.Values.IsExpression)
                {
                    var allowedValues = await context.ResolveValueAsync<System.Data.DataTable>(parameterName, parameter.Values, null, false, cancellationToken).ConfigureAwait(false);
                    // A null table yields no rows. The first column gives the value and a second
                    // column, when present, the description; a row holding 01 and Main site gives
                    // Value 01 with Main site as its description.
                    foreach(System.Data.DataRow row in allowedValues?.Rows.Cast<System.Data.DataRow>() ?? Enumerable.Empty<System.Data.DataRow>())
                    {
                        valueOptions.Add(new ParameterValueOption
                        {
                            Value = Conversion.ToString(row[0]),
                            Description = allowedValues.Columns.Count > 1 ? Conversion.ToString(row[1]) : null
                        });
                    }
                }
            }

            _logger.LogInformation("{ParameterCount} values loaded.", valueOptions.Count);
            return valueOptions;
        }
    }
}
