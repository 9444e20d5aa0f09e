/*
 * Keeps a PasswordBox or WatermarkPasswordBox in two-way sync with bindable PlainPassword and
 * SecurePassword attached properties. Changes to those properties write into the control's
 * Password. Class-level PasswordChanged handlers copy the control's password back into both
 * properties. A per-element IsUpdatingPassword flag, managed by UpdateControl, stops each
 * direction from echoing back into the other.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace VelviNex.UI.Extensions
{
	public static class Password
	{
		/// <summary>
		/// Can be attached to any element, but only PasswordBox and WatermarkPasswordBox react to
		/// it.
		/// </summary>
		public static readonly DependencyProperty PlainPasswordProperty;

		public static readonly DependencyProperty SecurePasswordProperty;

		/// <summary>
		/// Private per-element re-entrancy flag, false by default and true only while UpdateControl
		/// runs its action.
		/// </summary>
		private static readonly DependencyProperty IsUpdatingPasswordProperty;

		/// <summary>
		/// Registering class handlers here means they cover every instance of both control types
		/// once this class is first used.
		/// </summary>
		static Password()
		{
			PlainPasswordProperty
					= DependencyProperty.RegisterAttached("PlainPassword", typeof(string),
						typeof(Password),
						new FrameworkPropertyMetadata(OnPlainPasswordChanged));

			SecurePasswordProperty
					= DependencyProperty.RegisterAttached("SecurePassword",
						typeof(SecureString), typeof(Password),
						new FrameworkPropertyMetadata(OnSecurePasswordChanged));

			IsUpdatingPasswordProperty
					= DependencyProperty.RegisterAttached("IsUpdatingPassword",
						typeof(bool), typeof(Password));

			EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent,
					new RoutedEventHandler(OnPasswordChanged));

			EventManager.RegisterClassHandler(typeof(WatermarkPasswordBox), WatermarkPasswordBox.PasswordChangedEvent,
					new RoutedEventHandler(OnPasswordChanged));
		}

		public static void SetPlainPassword(DependencyObject dependencyObject, string value)
		{
			dependencyObject.SetValue(PlainPasswordProperty, value);
		}

		public static string GetPlainPassword(DependencyObject dependencyObject)
		{
			return (string)dependencyObject.GetValue(PlainPasswordProperty);
		}

		public static void SetSecurePassword(DependencyObject dependencyObject, SecureString value)
		{
			dependencyObject.SetValue(SecurePasswordProperty, value);
		}

		public static SecureString GetSecurePassword(DependencyObject dependencyObject)
		{
			return (SecureString)dependencyObject.GetValue(SecurePasswordProperty);
		}

		static void OnPlainPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			UpdateControl(dependencyObject, o =>
			{
				if (o is PasswordBox passwordBox)
					passwordBox.Password = (string)e.NewValue;

				else if (o is WatermarkPasswordBox watermarkPasswordBox)
					watermarkPasswordBox.Password = (string)e.NewValue;
			});
		}

		static void OnSecurePasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			UpdateControl(dependencyObject, o =>
			{
				if (o is PasswordBox passwordBox)
					passwordBox.Password = ((SecureString)e.NewValue).ConvertToUnsecureString();

				else if (o is WatermarkPasswordBox watermarkPasswordBox)
					watermarkPasswordBox.Password = ((SecureString)e.NewValue).ConvertToUnsecureString();
			});
		}

		/// <summary>
		/// While the flag is set, the two SetCurrentValue calls raise the property callbacks, but
		/// those return early instead of writing back into the control. SetCurrentValue also keeps
		/// any binding on the properties in place.
		/// </summary>
		static void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			UpdateControl(sender, o =>
			{
				if (o is PasswordBox passwordBox)
				{
					passwordBox.SetCurrentValue(SecurePasswordProperty, passwordBox.SecurePassword);
					passwordBox.SetCurrentValue(PlainPasswordProperty, passwordBox.Password);
				}

				else if (o is WatermarkPasswordBox watermarkPasswordBox)
				{
					watermarkPasswordBox.SetCurrentValue(SecurePasswordProperty, watermarkPasswordBox.SecurePassword);
					watermarkPasswordBox.SetCurrentValue(PlainPasswordProperty, watermarkPasswordBox.Password);
				}
			});
		}

		/// <summary>
		/// Sources that are not DependencyObjects are ignored. The finally block resets the flag
		/// even if the action throws, so the element is never left blocked.
		/// </summary>
		static void UpdateControl(object source, Action<DependencyObject> action)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (action == null) throw new ArgumentNullException(nameof(action));

			if (source is not DependencyObject o) return;
			if ((bool)o.GetValue(IsUpdatingPasswordProperty)) return;

			o.SetValue(IsUpdatingPasswordProperty, true);

			try
			{
				action(o);
			}
			finally
			{
				o.SetValue(IsUpdatingPasswordProperty, false);
			}
		}
	}
}
