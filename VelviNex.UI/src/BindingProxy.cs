/*
 * Holds one arbitrary object in the Data dependency property so XAML bindings can write and read
 * it; being a Freezable, it can be declared among resources.
 */
using System.Windows;

namespace VelviNex.UI
{
	public class BindingProxy : Freezable
	{
		#region Properties

		public object Data
		{
			get
			{
				return GetValue(DataProperty);
			}
			set
			{
				SetValue(DataProperty, value);
			}
		}

		#endregion

		#region Fields

		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data",
			                            typeof(object),
			                            typeof(BindingProxy),
			                            new UIPropertyMetadata(null));

		#endregion

		#region Methods

		protected override Freezable CreateInstanceCore()
		{
			// Freezable copies call this to get a fresh, empty instance.
			return new BindingProxy();
		}

		#endregion
	}
}
