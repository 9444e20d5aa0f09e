/*
 * Callback contract with one asynchronous method for each job event: creation, update, log line,
 * message request and deletion, keyed by a job or its ID.
 */
using VelviNex.BuildTool.Client.Contracts;
using System;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Hubs
{
    public interface IPackageStatusClient
    {
        Task OnJobCreatedAsync(Job job);

        Task OnJobUpdatedAsync(Job job);

        Task OnJobLogMessageAsync(Guid jobId, Guid? taskId, string logMessage);

        Task OnJobMessageRequestAsync(Guid jobId, JobMessage message);

        Task OnJobDeletedAsync(Guid jobId);
    }
}
