using System;
using System.Windows.Markup;

namespace VelviNex.UI
{
	/// <summary>
	/// XAML support for specifying an EnumType to bind for an enumeration.
	/// </summary>
	public class EnumValuesSourceExtension : MarkupExtension
	{
		[ConstructorArgument("enumType")]
		public Type? EnumType { get; set; }

		/// <summary>
		/// Default (parameterless) constructor.
		/// </summary>
		public EnumValuesSourceExtension() { }

		/// <summary>
		/// Constructor sets EnumType property.
		/// </summary>
		/// <param name="enumType"></param>
		public EnumValuesSourceExtension(Type enumType)
		{
			EnumType = enumType ?? throw new ArgumentNullException(nameof(enumType));
		}

		/// <summary>
		/// Throws when EnumType is unset or not an enum type.
		/// </summary>
		public override object? ProvideValue(IServiceProvider? serviceProvider)
		{
			// Returns an Array of the enum values in underlying value order, for use as an
			// ItemsSource.
			return Enum.GetValues(EnumType!);
		}
	}
}
