/*
 * Asynchronous job persistence contract. Adding by name and status returns the created Job, while
 * updating and log appending act on existing jobs.
 */
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Services
{
    public interface IJobStore
    {
        Task<Job> AddAsync(string jobName, StatusResult status, CancellationToken cancellationToken = default);

        Task UpdateAsync(Job job, CancellationToken cancellationToken = default);

        Task AppendToJobLogAsync(Guid jobId, string logMessage, CancellationToken cancellationToken = default);

        /// <summary>
        /// The log is left out unless includeLog is set to true.
        /// </summary>
        Task<Job> GetAsync(Guid jobId, bool includeLog = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes no job argument, so it acts on the store as a whole.
        /// </summary>
        Task HouseKeepAsync(CancellationToken cancellationToken = default);
    }
}
