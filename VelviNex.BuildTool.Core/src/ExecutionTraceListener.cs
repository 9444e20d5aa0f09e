using System.Diagnostics;
using System.Text;
using BuildContext = VelviNex.BuildTool.Core.Execution.BuildContext;

namespace VelviNex.BuildTool.Core;

/// <summary>
/// Represents a trace listener which captures the logs and passes them to the current build context.
/// </summary>
/// <seealso cref="TraceListener" />
public sealed class ExecutionTraceListener : TraceListener
{
    /// <summary>
    /// Holds everything written since the last Clear, so ToString can return the captured output;
    /// it is sized up front at about 80 KB.
    /// </summary>
    private readonly StringBuilder _buffer = new StringBuilder(80 * 1024);

    /// <summary>
    /// Gets the build context being logged to.
    /// </summary>
    /// <value>
    /// The context.
    /// </value>
    public BuildContext Context { get; }

    /// <summary>
    /// Initializes an instance of the <see cref="ExecutionTraceListener"/> class.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
    public ExecutionTraceListener(BuildContext context)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
        // The listener registers itself on creation, so it must be disposed to stop receiving
        // output from the whole process.
        Trace.Listeners.Add(this);
    }
    
    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // Removal happens only on explicit disposal, never from a finalizer, so the shared
        // listener collection is not touched during finalization.
        if (disposing)
            Trace.Listeners.Remove(this);

        base.Dispose(disposing);
    }

    /// <inheritdoc />
    public override void Write(string? message)
    {
        _buffer.Append(message);
        // A null message is forwarded to the context as null.
        Context.OnMessageLogged(message!);
    }

    /// <inheritdoc />
    public override void WriteLine(string? message)
    {
        _buffer.AppendLine(message);
        // Adds the line break for the context because OnMessageLogged receives raw text, not
        // lines.
        Context.OnMessageLogged(message + Environment.NewLine);
    }

    /// <summary>
    /// Clears the buffer for the current trace listener.
    /// </summary>
    public void Clear()
    {
        _buffer.Clear();
    }

    /// <summary>Returns the captured output since the last call to <see cref="Clear"/>.</summary>
    /// <returns>The captured output.</returns>
    public override string ToString()
    {
        return _buffer.ToString();
    }
}
