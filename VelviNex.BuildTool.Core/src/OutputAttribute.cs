namespace VelviNex.BuildTool.Core;

/// <summary>
/// Indicates whether a task's property should be treated as an Output parameter
/// in Visual Studio/MSBuild.
/// </summary>
/// <seealso cref="Attribute" />
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class OutputAttribute : Attribute
{
    /// <summary>
    /// Gets a value indicating whether this instance is output.
    /// </summary>
    /// <value>
    /// <see langword="true" /> if this instance is output; otherwise, <see langword="false" />.
    /// </value>
    public bool IsOutput { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputAttribute"/> class.
    /// </summary>
    /// <param name="isOutput">if set to <see langword="true" /> the property being flagged is an output property, otherwise, it is an input.</param>
    public OutputAttribute(bool isOutput)
    {
        // With false the property is marked as an input.
        IsOutput = isOutput;
    }
}
