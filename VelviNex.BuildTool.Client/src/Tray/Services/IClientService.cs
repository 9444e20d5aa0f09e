/*
 * Declares the tray's calls to the build tool service. These cover package upload and download,
 * parameter lookup, validation and install with Financials credentials, job queries, and answering
 * a job's question.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Client.Contracts;

namespace VelviNex.BuildTool.Client.Tray.Services
{
    /// <summary>
    /// Calls the build tool service over HTTP.
    /// </summary>
    public interface IClientService
    {
        Task<byte[]> DownloadAsync(Guid packageId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the package as a byte array; the overload below takes it as a stream. Both return
        /// a Guid.
        /// </summary>
        Task<Guid> UploadAsync(byte[] package, CancellationToken cancellationToken = default);

        Task<Guid> UploadAsync(System.IO.Stream packageStream, CancellationToken cancellationToken = default);

        Task<ICollection<Parameter>> GetParametersAsync(Guid packageId, FinancialsCredentials credentials, CancellationToken cancellationToken = default);

        /// <summary>
        /// Lists the value options of one named parameter of a package, looked up with the given
        /// credentials.
        /// </summary>
        Task<ICollection<ParameterValueOption>> GetParameterValuesAsync(Guid packageId, string parameterName, FinancialsCredentials credentials, CancellationToken cancellationToken = default);

        Task ValidateAsync(Guid packageId, IDictionary<string, object> parameters, FinancialsCredentials credentials, CancellationToken cancellationToken = default);

        Task<Guid> InstallAsync(Guid packageId, IDictionary<string, object> parameters, FinancialsCredentials credentials, CancellationToken cancellationToken = default);

        Task<ICollection<Job>> GetJobsAsync(CancellationToken cancellationToken = default);

        Task<Job> GetJobAsync(Guid jobId, CancellationToken cancellationToken = default);

        Task<string> GetJobLogAsync(Guid jobId, CancellationToken cancellationToken = default);

        /// <summary>
        /// messageId identifies which of the job's questions is being answered.
        /// </summary>
        Task SendMessageResponseAsync(Guid jobId, Guid messageId, string messageResponse, CancellationToken cancellationToken = default);
    }
}
