/*
 * Wraps an HttpClient as a typed client for a package and job service: it uploads, downloads,
 * validates and installs packages, reads package parameters, lists jobs and their logs, and
 * answers job messages. Each method builds a route under "package" or "jobs", sends JSON or a raw
 * stream, and passes the response through CheckErrorResponseAsync before reading the body. A
 * failed status therefore always surfaces as an HttpApiException, never as a partly read result.
 * The class keeps no state of its own beyond the injected HttpClient, which it does not dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core;

namespace VelviNex.BuildTool.Client.Tray.Services
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// The routes are relative URIs, so they only work when the injected HttpClient has a
        /// BaseAddress; they are resolved against it.
        /// </summary>
        private const string PackageRoute = "package";
        private const string JobsRoute = "jobs";
        /// <summary>
        /// 81920 bytes is the buffer size Stream.CopyToAsync uses when none is given.
        /// </summary>
        private const int DefaultBufferSize = 81920;

        public ClientService(HttpClient httpClient)
        {
            HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public HttpClient HttpClient { get; }
        public async Task<byte[]> DownloadAsync(Guid packageId, CancellationToken cancellationToken = default)
        {
            // ResponseHeadersRead makes the call return once the headers arrive, so the body is
            // streamed below instead of being buffered by HttpClient first; the using keeps the
            // response open until the copy ends.
            using var response = await HttpClient.GetAsync($"{PackageRoute}/{packageId}", HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);

            using (var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // The copy grows the memory stream as needed, so the whole package is held in
                    // memory before ToArray makes a right-sized copy of it.
                    await responseStream.CopyToAsync(memoryStream, DefaultBufferSize, cancellationToken).ConfigureAwait(false);
                    return memoryStream.ToArray();
                }
            }
        }

        public async Task<Guid> UploadAsync(byte[] package, CancellationToken cancellationToken = default)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // The upload is awaited inside the using, so the memory stream is disposed only after
            // the request has been sent.
            using (var packageStream = new System.IO.MemoryStream(package))
            {
                return await UploadAsync(packageStream, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Guid> UploadAsync(System.IO.Stream packageStream, CancellationToken cancellationToken = default)
        {
            if (packageStream == null)
            {
                throw new ArgumentNullException(nameof(packageStream));
            }

            // The stream is sent from its current position as the raw PUT body, and the service
            // answers with a JSON Guid that is read once the status has been checked.
            var response = await HttpClient.PutAsync(PackageRoute, new StreamContent(packageStream), cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<Guid>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICollection<Parameter>> GetParametersAsync(Guid packageId, FinancialsCredentials credentials, CancellationToken cancellationToken = default)
        {
            // Credentials go in a POST body, which is why a read-only query uses POST here.
            var response = await HttpClient.PostAsJsonAsync($"{PackageRoute}/{packageId}/parameters", credentials, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<Parameter[]>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICollection<ParameterValueOption>> GetParameterValuesAsync(Guid packageId, string parameterName, FinancialsCredentials credentials, CancellationToken cancellationToken = default)
        {
           // The parameter name is placed as-is into the route path.
           var response = await HttpClient.PostAsJsonAsync($"{PackageRoute}/{packageId}/parameter_values/{parameterName}", credentials, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<ParameterValueOption[]>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task ValidateAsync(Guid packageId, IDictionary<string, object> parameters, FinancialsCredentials credentials, CancellationToken cancellationToken = default)
        {
            // Each value is turned into a string by Conversion.ToString; a null dictionary leaves
            // Parameters null.
            var validateRequest = new InstallPackageRequest
            {
                PackageId = packageId,
                Parameters = (parameters as Dictionary<string, string>) ?? parameters?.ToDictionary(p => p.Key, p => VelviNex.BuildTool.Core.Conversion.ToString(p.Value)),
                Credentials = credentials
            };
            // No body is read back: a success status means the parameters passed validation, and
            // any failure is thrown by CheckErrorResponseAsync.
            var response = await HttpClient.PostAsJsonAsync($"{PackageRoute}/validate_parameters", validateRequest, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Guid> InstallAsync(Guid packageId, IDictionary<string, object> parameters, FinancialsCredentials credentials, CancellationToken cancellationToken = default)
        {
            // Built the same way as the validation request, so both calls send identical payloads
            // for the same input.
            var installRequest = new InstallPackageRequest
            {
                PackageId = packageId,
                Parameters = (parameters as Dictionary<string, string>) ?? parameters?.ToDictionary(p => p.Key, p => VelviNex.BuildTool.Core.Conversion.ToString(p.Value)),
                Credentials = credentials
            };
            // Installing posts to the bare package route, and the reply is a JSON Guid.
            var response = await HttpClient.PostAsJsonAsync(PackageRoute, installRequest, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<Guid>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICollection<Job>> GetJobsAsync(CancellationToken cancellationToken = default)
        {
            var response = await HttpClient.GetAsync(JobsRoute, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<Job[]>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task<Job> GetJobAsync(Guid jobId, CancellationToken cancellationToken = default)
        {
            var response = await HttpClient.GetAsync($"{JobsRoute}/{jobId}", cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<Job>(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task<string> GetJobLogAsync(Guid jobId, CancellationToken cancellationToken = default)
        {
            var response = await HttpClient.GetAsync($"{JobsRoute}/{jobId}/log", cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
            // The log comes back as plain text, not JSON.
            return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task SendMessageResponseAsync(Guid jobId, Guid messageId, string messageResponse, CancellationToken cancellationToken = default)
        {
            // A null response is sent as an empty string, so the body is always the JSON string
            // literal "".
            var response = await HttpClient.PostAsJsonAsync($"{JobsRoute}/{jobId}/message_response/{messageId}", messageResponse ?? string.Empty, cancellationToken).ConfigureAwait(false);
            await CheckErrorResponseAsync(response, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns any non-success response into an HttpApiException and leaves success responses and
        /// their content untouched.
        /// </summary>
        private static async Task CheckErrorResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            ErrorResponse errorResponse = null;
            try
            {
                // The error body is read before EnsureSuccessStatusCode so that the server's
                // message can be used; if it is not valid JSON, this throws and errorResponse
                // stays null.
                errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>(cancellationToken: cancellationToken).ConfigureAwait(false);
                // The status is known to be a failure here, so this always throws and moves
                // control into the catch.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // The server's Error text is preferred; with no parsable body, the message of the
                // caught exception is used, e.g. the status text from EnsureSuccessStatusCode or a
                // JSON parse error.
                throw new HttpApiException(errorResponse?.Error ?? ex.Message, ex);
            }
        }
    }
}
