using System;

namespace VelviNex.ReportingServices
{
    /// <summary>
    /// Represents a property name to used for mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SsrsPropertyAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Gets or sets whether the property is read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsrsPropertyAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public SsrsPropertyAttribute(string propertyName)
        {
            // This holds the name the property is mapped to. It may differ from the C# property
            // name, and no check is made for null or empty names.
            PropertyName = propertyName;
        }
    }
}
