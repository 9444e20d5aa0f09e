using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a key-value pair of parameter data, used
    /// when invoking a build process as a command-line exe.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    public class ParameterValue : BaseObject
    {
        /// <summary>
        /// The name of the parameter.
        /// </summary>
        [DataMember(Order = 1)]
        public ExpressionValue<string> Name { get; set; }

        /// <summary>
        /// The assigned value of the parameter.
        /// </summary>
        [DataMember(Order = 2)]
        public ExpressionValue<string> Value { get; set; }

        /// <summary>
        /// Converts a raw string value to a typed value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="type">The expected data type of the value.</param>
        /// <returns>An object containing the converted value.</returns>
        public static object ConvertStringToTypedValue(string value, ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Boolean:
                    return Conversion.To<bool?>(value);

                case ParameterType.Integer:
                    return Conversion.To<int?>(value);

                case ParameterType.Decimal:
                    return Conversion.To<decimal?>(value);

                case ParameterType.Code:
                    // Codes are upper-cased with spaces turned into underscores, so "my code"
                    // becomes "MY_CODE". Other whitespace is kept, and null stays null.
                    return value?.ToUpperInvariant()?.Replace(' ', '_');
            }

            // Types with no case here, text included, get the raw string back.
            return value;
        }

        /// <summary>
        /// Converts a typed value to a string.
        /// </summary>
        public static string ConvertTypedValueToString(object value, ParameterType type)
        {
            var result = Conversion.ToString(value);
            // Applies the same Code normalisation, so both directions agree.
            return type == ParameterType.Code ? result?.ToUpperInvariant()?.Replace(' ', '_') : result;
        }
    }
}
