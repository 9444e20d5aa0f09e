using System;
using System.Windows;
using System.Windows.Markup;

/*
 * https://docs.microsoft.com/en-us/dotnet/framework/wpf/advanced/how-to-create-a-basic-markup-extension
 */

namespace VelviNex.UI
{
	/// <summary>
	/// Supports our markup extensions that may need information about the current target property and/or object.
	/// </summary>
	internal struct MarkupExtensionServiceProvider : IServiceProvider, IProvideValueTarget
	{
		/// <summary>
		/// Supplies IProvideValueTarget so a markup extension can be evaluated from code with a
		/// known target.
		/// </summary>
		public object TargetObject { get; }

		public object TargetProperty { get; }

		public MarkupExtensionServiceProvider(object targetObject, object targetProperty)
		{
			TargetObject = targetObject ?? throw new ArgumentNullException(nameof(targetObject));
			TargetProperty = targetProperty ?? throw new ArgumentNullException(nameof(targetProperty));
		}

		/// <summary>
		/// Any other service request returns null.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IProvideValueTarget))
			{
				return this;
			}
			return null!;
		}
	}
}
