using System;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a fixed or runtime-evaluated value.
    /// </summary>
    /// <typeparam name="T">The type of value.</typeparam>
    [DataContract]
    public struct ExpressionValue<T>
    {
        /// <summary>
        /// All fields start zeroed, so an unset instance such as Default holds
        /// ExpressionValueType's zero value in Type.
        /// </summary>
        private T _value;
        private string _expression;

        /// <summary>
        /// Gets the fixed or evaluated value.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public T Value
        {
            get { return _value; }
            set
            {
                // Each setter also sets Type, so whichever of Value or Expression is set last
                // decides the kind, even when set to null or default. Members equal to their
                // default are not written. On reading, only present members run their setter,
                // Value first by Order.
                _value = value;
                Type = ExpressionValueType.Value;
            }
        }

        /// <summary>
        /// Gets the raw expression.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string Expression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                Type = ExpressionValueType.Expression;
            }
        }

        /// <summary>
        /// Gets the type of value stored in this expression value instance.
        /// </summary>
        public ExpressionValueType Type { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this expression value holds a fixed value.
        /// </summary>
        public bool IsValue => Type == ExpressionValueType.Value;

        /// <summary>
        /// Gets a value indicating whether this expression value holds an expression.
        /// </summary>
        public bool IsExpression => Type == ExpressionValueType.Expression;

        /// <summary>
        /// Gets a default instance.
        /// </summary>
        public static readonly ExpressionValue<T> Default;

        /// <summary>
        /// Creates a new expression value from a fixed value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public static ExpressionValue<T> FromValue(T value)
        {
            return new ExpressionValue<T>()
            {
                Value = value,
                Type = ExpressionValueType.Value
            };
        }

        /// <summary>
        /// Creates a new expression value from a fixed value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public static ExpressionValue<T> FromValue(ref T value)
        {
            return new ExpressionValue<T>()
            {
                Value = value,
                Type = ExpressionValueType.Value
            };
        }

        /// <summary>
        /// Creates a new expression value from a raw expression.
        /// </summary>
        /// <param name="expression">The expression to set.</param>
        public static ExpressionValue<T> FromExpression(string expression)
        {
            // A null expression throws here, while the Expression setter accepts null.
            return new ExpressionValue<T>()
            {
                Expression = expression ?? throw new ArgumentNullException(nameof(expression)),
                Type = ExpressionValueType.Expression
            };
        }

        /// <summary>
        /// Creates a new expression value from an encoded expression.
        /// </summary>
        /// <param name="type">The type of expression to encode.</param>
        /// <param name="parameter">The expression data to encode.</param>
        /// <returns>An expression value object.</returns>
        public static ExpressionValue<T> FromExpression(ExpressionType type, string parameter)
        {
            // Type comes from the Expression setter.
            return new ExpressionValue<T>
            {
                Expression = new Expression { Type = type, Parameter = parameter }.ToString()
            };
        }

        /// <summary>
        /// Converts a fixed value to an expression value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static implicit operator ExpressionValue<T>(T value)
        {
            // This lets a plain value be assigned directly, as in IsEnabled = true on Step.
            return FromValue(ref value);
        }

        /// <summary>
        /// Converts an expression value to a fixed value.
        /// </summary>
        /// <param name="value">The expression value object.</param>
        /// <exception cref="InvalidCastException">The object does not contain a fixed value, and cannot be directly converted.</exception>
        public static implicit operator T(ExpressionValue<T> value)
        {
            // Only a fixed value converts. An expression throws rather than yielding default.
            if (!value.IsValue)
            {
                throw new InvalidCastException("Cannot cast expression to a value.");
            }

            return value.Value;
        }
    }
}
