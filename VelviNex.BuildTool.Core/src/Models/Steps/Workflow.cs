/*
 * Copies workflow definition files into the workflow source directory configured in the database.
 * Each .rules file that sits beside a source file is copied with it. The path is expanded to
 * *.xoml files. The target directory must be set in the WORKFLOW_ENGINE/SOURCE_DIR setting and
 * must already exist.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps
{
    /// <summary>
    /// A build step that imports workflows to the system.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    [StepInfo(name: "Workflow", displayName: "Import Workflow", description: "Import a workflow definition file.")]
    public class Workflow : Step
    {
        /// <summary>
        /// Gets or sets the path to the file(s) to be scanned.
        /// </summary>
        [DataMember(Order = 100)]
        [DisplayName("Path")]
        [Description("The path to the workflow definition to be imported.")]
        public ExpressionValue<string> Path { get; set; } = null;

        /// <summary>
        /// Executes the step.
        /// </summary>
        /// <param name="context">The build execution context.</param>
        /// <param name="cancellationToken">The optional cancellation token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the base import operation.</returns>
        public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
        {
            // Folder paths are expanded to the *.xoml files they contain; a null result fails the
            // step, while an empty one only logs.
            ICollection<string> workflowPaths = await context.ResolveFilePathsAsync(nameof(this.Path), this.Path, expansionFilter: "*.xoml", cancellationToken: cancellationToken).ConfigureAwait(false);

            if (workflowPaths is null)
            {
                throw new BuildProcessException("Workflow file not found.");
            }
            else if (workflowPaths.Count == 0)
            {
                context.Log("Workflow directory is empty.");
                return;
            }

            // The target directory is read after the empty-folder check, so an empty folder ends
            // the step without needing the setting.
            string? workflowRoot = await context!.Database.GetSettingAsync("WORKFLOW_ENGINE", "SOURCE_DIR", cancellationToken: cancellationToken).ConfigureAwait(false);

            if (string.IsNullOrEmpty(workflowRoot))
            {
                throw new InvalidOperationException("Workflow directory has not been configured for this system.");
            }
            else if (!Directory.Exists(workflowRoot))
            {
                throw new InvalidOperationException($"The workflow directory '{workflowRoot}' does not exist.");
            }

            foreach (string path in workflowPaths)
            {
                ImportWorkflow(context, path, workflowRoot);
                // Cancellation is checked only after each file is done, so a copy in progress
                // always finishes.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Keeps the destination's rules file in step with the source. When a source rules file
        /// exists it is copied over. Otherwise any existing rules file at the destination is
        /// deleted, so a stale one is not left behind.
        /// </summary>
        private static void ImportWorkflow(BuildContext context, string sourceWorkflowPath, string workflowRoot)
        {
            // A workflow can (and often will) have a rules file so look for that as well
            string? sourceRulesPath = System.IO.Path.ChangeExtension(sourceWorkflowPath, ".rules");

            if (!System.IO.File.Exists(sourceRulesPath))
            {
                sourceRulesPath = null;
            }

            // Only the file name is kept, so two sources with the same file name land on the same
            // target, and the later one overwrites the earlier.
            string workflowPath = System.IO.Path.Combine(workflowRoot, System.IO.Path.GetFileName(sourceWorkflowPath));
            string rulesPath = System.IO.Path.ChangeExtension(workflowPath, ".rules");

            context.Log($"Copying workflow definition file to {workflowPath}");
            System.IO.File.Copy(sourceWorkflowPath, workflowPath, overwrite: true);

            if (sourceRulesPath is not null)
            {
                context.Log($"Copying workflow definition rules file to {rulesPath}");
                System.IO.File.Copy(sourceRulesPath, rulesPath, overwrite: true);
            }
            else if (System.IO.File.Exists(rulesPath))
            {
                context.Log($"Deleting workflow definition rules file from {rulesPath}");
                System.IO.File.Delete(rulesPath);
            }
        }
    }
}
