/*
 * Shows the user a message with a set of buttons and stores the label of the chosen button in the
 * Result output. Text and Buttons are resolved through the build context, with Buttons defaulting
 * to "OK". The comma-separated list is then split into trimmed labels and passed, with the step
 * Title, to the environment's ShowMessageAsync, and whatever that call returns is written to
 * Result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models.Steps;

/// <summary>
/// Displays a message to the user.
/// </summary>
[DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
[StepInfo("Message", "Message", "Display a message to the user.")]
public class Message : Step
{
    /// <summary>
    /// Gets or sets the text for the message.
    /// </summary>
    [DataMember(Order = 100)]
    [DisplayName("Text")]
    [Description("The message text.")]
    public ExpressionValue<string> Text { get; set; }
        
    /// <summary>
    /// Gets or sets the buttons to display.
    /// </summary>
    [DataMember(Order = 101)]
    [DisplayName("Buttons")]
    [Description("The list of displayed buttons, separated by a comma.")]
    public ExpressionValue<string> Buttons { get; set; }
        
    /// <summary>
    /// Get the button selected by the user.
    /// </summary>
    [DataMember(Order = 102)]
    [DisplayName("Result")]
    [Description("The selected button.")]
    [Output(true)]
    public ExpressionValue<string> Result { get; set; }

    /// <inheritdoc />
    public override async Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default)
    {
        var text = await context
            .ResolveValueAsync(nameof(Text), Text, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var buttons = await context
            .ResolveValueAsync(nameof(Buttons), Buttons, "OK", cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // An expression that resolves to an empty string still produces a single OK button, not a
        // dialog with no buttons.
        if (string.IsNullOrEmpty(buttons))
            buttons = "OK";

        // For example, "Yes, No,,Cancel" becomes ["Yes", "No", "Cancel"]: empty entries are
        // dropped and each label is trimmed.
        var result = await context.Environment
            .ShowMessageAsync(Title, text, buttons.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((b) => b.Trim()).ToArray())
            .ConfigureAwait(false);

        // Result is marked as an output, so later steps can read the chosen label through the
        // context.
        context.SetValue(Result, result);
    }
}
