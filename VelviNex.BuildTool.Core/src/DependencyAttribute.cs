namespace VelviNex.BuildTool.Core;

/// <summary>
/// Indicates that a Task depends on another Task by name.
/// </summary>
/// <seealso cref="Attribute" />
[AttributeUsage(AttributeTargets.Class)]
public sealed class DependencyAttribute : Attribute
{
    /// <summary>
    /// Gets the name of the dependency.
    /// </summary>
    /// <value>
    /// The name of the dependency.
    /// </value>
    public string DependencyName { get; }
    
    /// <summary>
    /// Initializes an instance of the <see cref="DependencyAttribute"/> class.
    /// </summary>
    /// <param name="dependencyName">The name of the dependency.</param>
    public DependencyAttribute(string dependencyName)
    {
        // The name is stored exactly as given, with no check for null or empty.
        DependencyName = dependencyName;
    }
}
