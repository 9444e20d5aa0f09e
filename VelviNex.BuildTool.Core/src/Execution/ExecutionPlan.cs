using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// An execution plan which holds all build step tasks and is responsible for executing each step.
    /// </summary>
    public sealed class ExecutionPlan : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="BuildContext"/> instance which is shared between all tasks.
        /// </summary>
        public BuildContext Context { get; }

        /// <summary>
        /// Gets the collection of <see cref="ExecutionTask"/> instances representing each step to be executed within the execution plan.
        /// </summary>
        public Collection<ExecutionTask> Tasks { get; } = new Collection<ExecutionTask>();


        /// <summary>
        /// Private so that plans come only from BuildAsync, with a context already prepared.
        /// </summary>
        private ExecutionPlan(BuildContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Disposes the execution plan.
        /// </summary>
        public void Dispose()
        {
            // The context is shared by all tasks, so disposing the plan ends it for every task,
            // including its temporary files.
            Context.Dispose();
        }

        /// <summary>
        /// Asynchronously builds an execution plan from the specified package.
        /// </summary>
        /// <param name="package">The <see cref="BuildPackage"/> instance to convert into an execution plan.</param>
        /// <param name="environment">The <see cref="IBuildEnvironment"/> instance to use when executing the execution plan.</param>
        /// <param name="progress">An optional <see cref="IProgress{Int32}"/> instance to inform via the method Report as the process moves forward.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> instance which can be used to cancel the asynchronous operation if necessary.</param>
        /// <returns></returns>
        public static async Task<ExecutionPlan> BuildAsync(BuildPackage package, IBuildEnvironment environment, IProgress<int> progress = null, CancellationToken cancellationToken = default)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // The context is disposed by the finally block unless ownership has passed to the
            // returned plan.
            BuildContext context = null;
            try
            {
                context = new BuildContext(package, environment);
                // Parameter values must be in place before step Enabled values are resolved.
                context.EnsureParameterValues();
                await package.Contents.ExtractAllAsync(context.TemporaryFiles.FolderPath, cancellationToken).ConfigureAwait(false);
                // Progress runs from 0 after extraction to the step count, one report per step.
                progress?.Report(0);

                ExecutionPlan plan = new ExecutionPlan(context);
                for (int i = 0; i < package.Process.Steps.Count; i++)
                {
                    Step step = package.Process.Steps[i];
                    // Disabled steps are left out of the plan; Enabled is resolved again for each
                    // task at execution time.
                    if (await plan.Context.ResolveValueAsync("Enabled", step.IsEnabled, true, cancellationToken: cancellationToken).ConfigureAwait(false))
                    {
                        plan.Tasks.Add(new ExecutionTask(step));
                    }
                    progress?.Report(i + 1);
                }
                // The plan now owns the context; clearing this stops the finally block from
                // disposing it.
                context = null;
                return plan;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Asynchronously executes the full package execution plan.
        /// </summary>
        /// <param name="progress">An optional <see cref="IProgress{Int32}"/> instance to inform via the method Report as the process moves forward.</param>
        /// <param name="taskDelay">An optional value to wait for at the start of each task's execution.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> instance which can be used to cancel the asynchronous operation if necessary.</param>
        public async Task<StepResults> ExecuteAsync(IProgress<int> progress = null, TimeSpan? taskDelay = null, CancellationToken cancellationToken = default)
        {
            StepResults results = new StepResults
            {
                StartTime = DateTimeOffset.Now,
                ProcessId = Context.Package.Process.Id,
                Status = StatusResult.InProgress
            };

            Context.Log("Starting process");
            Context.Log("--Package--");
            Context.Log("ID: " + Context.Package.Process.Id.ToString());
            Context.Log("Name: " + Context.Package.Process.Name);
            Context.Log("Version: " + Context.Package.Process.Version);
            Context.Log("Date: " + Context.Package.Process.ModifiedDate.ToString());
            Context.Log("Task Count: " + Tasks.Count.ToString());

            Context.Log("--Environment--");
            Context.Log("Machine Name: " + Environment.MachineName);
            Context.Log("User Name: " + Environment.UserName);
            Context.Log("Domain Name: " + Environment.UserDomainName);
            Context.Log("Start Time: " + results.StartTime.ToString(CultureInfo.InvariantCulture));
            Context.Log("Culture (UI): " + CultureInfo.CurrentCulture.Name + " (" + CultureInfo.CurrentUICulture.Name + ")");
            Context.Log("Current Directory: " + Environment.CurrentDirectory);
            Context.Log("64-Bit: " + Environment.Is64BitProcess);

            Context.Log("--PSF--");
            Context.Log("Server: " + Context.Credentials.Server);
            Context.Log("Database: " + Context.Credentials.Database);
            Context.Log("Company: " + Context.Credentials.CompanyCode);
            Context.Log("User: " + Context.Credentials.UserId);

            Context.Log("--Versions--");
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                Context.Log(entry.GetName().Name + ": " + entry.GetName().Version.ToString());
            }
            Assembly executing = Assembly.GetExecutingAssembly();
            if (executing != null)
            {
                Context.Log(executing.GetName().Name + ": " + executing.GetName().Version.ToString());
            }
            Context.Log("Package: " + Context.Package.Process.Version);



            // Stops at the first error; later tasks are not run and are not added to results.
            for (int i = 0; i < Tasks.Count; i++)
            {
                ExecutionTask task = Tasks[i];
                try
                {
                    // Cleared in finally, so log entries are tied to a task only while it runs.
                    Context.CurrentTask = task;
                    Context.Log("executing: " + task.Definition.Title);
                    task.Result.StartTime = DateTimeOffset.Now;
                    task.Result.Status = StatusResult.InProgress;
                    // i is reported at the start and again in finally, then i + 1 once the result
                    // is recorded.
                    progress?.Report(i);

                    if (await Context.ResolveValueAsync("Enabled", task.Definition.IsEnabled, true, cancellationToken: cancellationToken).ConfigureAwait(false))
                    {
                        if (taskDelay.HasValue)
                        {
                            // Only enabled tasks wait. Cancellation during the wait or the step
                            // lands in the catch below and is recorded as an error.
                            await Task.Delay(taskDelay.Value, cancellationToken).ConfigureAwait(false);
                        }
                        await task.Definition.ExecuteAsync(Context, cancellationToken).ConfigureAwait(false);
                        task.Result.Status = StatusResult.Success;
                        Context.Log("completed successfully.");
                    }
                    else
                    {
                        task.Result.Status = StatusResult.Skipped;
                        Context.Log("skipped.");
                    }
                }
                catch (Exception ex)
                {
                    task.Result.Status = StatusResult.Error;
                    Context.Log("completed with error.");
                    Context.Log(ex);
                }
                finally
                {
                    task.Result.FinishTime = DateTimeOffset.Now;
                    progress?.Report(i);
                    Context.CurrentTask = null;
                }

                results.Steps.Add(task.Result);
                progress?.Report(i + 1);

                if (task.Result.Status == StatusResult.Error)
                {
                    results.Status = StatusResult.Error;
                    break;
                }
            }

            // With no tasks, or none failing, the overall status is Success.
            if (results.Status != StatusResult.Error)
            {
                results.Status = StatusResult.Success;
            }
            results.FinishTime = DateTimeOffset.Now;
            Context.Log("All tasks complete.");
            return results;
        }
    }
}
