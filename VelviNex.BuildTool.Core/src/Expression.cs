namespace VelviNex.BuildTool.Core;

/// <summary>
/// Holds information about a distinct expression found while parsing project.
/// </summary>
public struct Expression
{
    /// <summary>
    /// Gets or sets the type of the expression.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public ExpressionType? Type { get; set; }

    /// <summary>
    /// Gets or sets the parameter value for the expression.
    /// </summary>
    /// <value>The parameter.</value>
    public string Parameter { get; set; }

    /// <inheritdoc />
    public override string? ToString()
    {
        // A null Type is not None, so a default Expression prints as "{ }" with empty parts.
        return Type is not ExpressionType.None ? $"{{{Type} {Parameter}}}" : null;
    }

    /// <summary>
    /// Tries to parse an expression based on its string representation.
    /// </summary>
    /// <param name="text">The string representation.</param>
    /// <returns>
    /// An instance of <see cref="Expression"/>. If the expressions cannot be parsed, the expression's Type property will be <see langword="null"/>.
    /// </returns>
    public static Expression TryParse(string text)
    {
        if (text is null)
            throw new ArgumentNullException(nameof(text));

        // Text has to be wrapped in braces, e.g. "{Name value}"; anything else gives a default
        // with a null Type.
        if (text.Length < 2 || text[0] != '{' || text[text.Length - 1] != '}')
            return default;

        // Splits at the first space only, so the parameter can itself contain spaces: "{A b c}"
        // gives type "A" and parameter "b c".
        string[] segments = text.Substring(1, text.Length - 2).Split(new[] {' '}, 2);

        if (segments.Length != 2)
            return default;

        // A name that cannot be converted falls back to None and is treated as unparsable.
        ExpressionType type = Conversion.To<ExpressionType>(segments[0], ExpressionType.None);

        if (type == ExpressionType.None)
            return default;

        return new Expression
        {
            Type = type,
            Parameter = segments[1]
        };
    }
}
