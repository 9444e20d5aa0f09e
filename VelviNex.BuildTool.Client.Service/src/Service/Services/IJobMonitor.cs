/*
 * Job tracking contract. Jobs are read synchronously, singly or all together, while creation and
 * updates to tasks, status and log are asynchronous and keyed by job ID with an optional task ID.
 */
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Service.Services
{
    public interface IJobMonitor
    {
        Job Get(Guid jobId);

        IReadOnlyCollection<Job> GetAll();

        /// <summary>
        /// If no status is given, the new job starts as InProgress, and the task completes with the
        /// new job's ID.
        /// </summary>
        Task<Guid> CreateAsync(string jobName, StatusResult status = StatusResult.InProgress);

        Task UpdateTasksAsync(Guid jobId, JobCollection updatedTasks);

        Task UpdateStatusAsync(Guid jobId, Guid? taskId, StatusResult updatedStatus);

        Task UpdateLogAsync(Guid jobId, Guid? taskId, string logMessage);

        /// <summary>
        /// Takes a title, a message and option strings, and completes with a string result.
        /// </summary>
        Task<string> SendMessageAndWaitAsync(Guid jobId, string title, string message, string[] options);

        Task OnMessageResponseAsync(Guid jobId, Guid messageId, string response);
    }
}
