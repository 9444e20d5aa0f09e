using System;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Represents a single executable build task.
    /// </summary>
    public class ExecutionTask
    {
        /// <summary>
        /// Gets the step definition to be executed.
        /// </summary>
        public Step Definition { get; }

        /// <summary>
        /// Gets the result of the step execution.
        /// </summary>
        public StepResult Result { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="ExecutionTask"/> class.
        /// </summary>
        /// <param name="definition">The task definition.</param>
        public ExecutionTask(Step definition)
        {
            // A null definition is rejected because the result is seeded from its Id and Title.
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            // Status stays None until ExecutionPlan runs the task.
            Result = new StepResult
            {
                StepId = Definition.Id,
                StepTitle = Definition.Title,
                Status = StatusResult.None
            };
        }
    }
}
