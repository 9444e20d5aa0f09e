/*
 * Lets XAML give a control its large and small image as an object, a resource key, or a text and
 * font family pair. Coercion turns those inputs into an ImageSource held in a private attached
 * property. When that resolved value changes, it is passed to OnImageSourceChanged along with the
 * control properties that should show it. The inherited fill brush, border brush and border
 * thickness properties restyle images built from a single GeometryDrawing on the properties of
 * each supported control type. The large and small sides use the same generic helpers and differ
 * only in which properties they read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DependencyObject = System.Windows.DependencyObject;
using Fluent;
using VelviNex.UI.Controls;

namespace VelviNex.UI.Extensions
{
	public static partial class Image
	{
		/// <summary>
		/// Private holder for the resolved large image. Nothing sets it here; its effective value
		/// comes from CoerceLargeImageSource. OnLargeImageChanged forces that coercion again
		/// whenever any input changes. While every input is null, coercion returns the null base
		/// value.
		/// </summary>
		static readonly DependencyProperty LargeImageSourceProperty
				= DependencyProperty.RegisterAttached("LargeImageSource",
					typeof(ImageSource), typeof(Image), new PropertyMetadata(null,
						OnLargeImageSourceChanged, CoerceLargeImageSource));

		/// <summary>
		/// Accepts any object, which ImageResource.CreateImageSource turns into a source. When the
		/// value is an ImageResource, its key, text and font family also become fallbacks for the
		/// matching properties through coercion.
		/// </summary>
		public static readonly DependencyProperty LargeImageProperty
				= DependencyProperty.RegisterAttached("LargeImage", typeof(object),
					typeof(Image), new PropertyMetadata(null, OnLargeImageChanged));

		/// <summary>
		/// Filled only through the dynamic resource reference set in OnResourceKeyChanged. Because
		/// it shares OnLargeImageChanged, a resource that resolves or changes later re-runs
		/// coercion. In CoerceImageSource it takes precedence over LargeImage.
		/// </summary>
		static readonly DependencyProperty LargeImageResourceProperty
				= DependencyProperty.RegisterAttached("LargeImageResource",
					typeof(object), typeof(Image), new PropertyMetadata(null,
						OnLargeImageChanged));

		/// <summary>
		/// When no key is set explicitly, coercion falls back to the ResourceKey of an
		/// ImageResource held in LargeImage.
		/// </summary>
		public static readonly DependencyProperty LargeImageResourceKeyProperty
				= DependencyProperty.RegisterAttached("LargeImageResourceKey",
					typeof(object), typeof(Image), new PropertyMetadata(null,
						OnLargeImageResourceKeyChanged, CoerceLargeImageResourceKey));

		/// <summary>
		/// Only used when LargeImage and the resource are both null. It needs a non-empty text and
		/// a non-null LargeImageFontFamily to produce an image.
		/// </summary>
		public static readonly DependencyProperty LargeImageTextProperty
				= DependencyProperty.RegisterAttached("LargeImageText", typeof(string),
					typeof(Image), new PropertyMetadata(null, OnLargeImageChanged,
						CoerceLargeImageText));

		public static readonly DependencyProperty LargeImageFontFamilyProperty
				= DependencyProperty.RegisterAttached("LargeImageFontFamily",
					typeof(FontFamily), typeof(Image), new PropertyMetadata(null,
						OnLargeImageChanged, CoerceLargeImageFontFamily));

		/// <summary>
		/// Each accessor below throws ArgumentNullException for a null target before touching the
		/// property system.
		/// </summary>
		public static void SetLargeImage(DependencyObject dependencyObject, object value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(LargeImageProperty, value);
		}

		public static object GetLargeImage(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return dependencyObject.GetValue(LargeImageProperty);
		}

		public static void SetLargeImageResourceKey(DependencyObject dependencyObject, object value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(LargeImageResourceKeyProperty, value);
		}

		public static object GetLargeImageResourceKey(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return dependencyObject.GetValue(LargeImageResourceKeyProperty);
		}

		public static void SetLargeImageText(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(LargeImageTextProperty, value);
		}

		public static string GetLargeImageText(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (string)dependencyObject.GetValue(LargeImageTextProperty);
		}

		public static void SetLargeImageFontFamily(DependencyObject dependencyObject, FontFamily value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(LargeImageFontFamilyProperty, value);
		}

		public static FontFamily GetLargeImageFontFamily(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (FontFamily)dependencyObject.GetValue(LargeImageFontFamilyProperty);
		}

		/// <summary>
		/// Every target property that can display the large image is listed here, including the
		/// plain Image.Source, MenuItem.Icon and the four ImageButton state sources, not only
		/// LargeIcon properties.
		/// </summary>
		private static void OnLargeImageSourceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			OnImageSourceChanged(dependencyObject, (ImageSource)e.NewValue, new[] {
				System.Windows.Controls.MenuItem.IconProperty, System.Windows.Controls.Image.SourceProperty, Button.LargeIconProperty,
				CheckBox.LargeIconProperty, DropDownButton.LargeIconProperty,
				InRibbonGallery.LargeIconProperty, RadioButton.LargeIconProperty,
				ToggleButton.LargeIconProperty, RibbonGroupBox.IconProperty,
				RibbonControl.IconProperty, TextBox.IconProperty, ComboBox.IconProperty,
				ScreenTip.ImageProperty, ImageButton.ImageSourceProperty,
				ImageButton.HoverImageSourceProperty, ImageButton.PressedImageSourceProperty,
				ImageButton.DisabledImageSourceProperty });
		}

		/// <summary>
		/// Shared by all four input properties, so a change to any one of them refreshes every
		/// derived value. Coercing the key, text or font family can change them, which re-enters
		/// this method. A changed key also sets the resource, which coerces the source again. The
		/// recursion stops once coercion yields no further change, because changed callbacks fire
		/// only on a real change of effective value.
		/// </summary>
		private static void OnLargeImageChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			dependencyObject.CoerceValue(LargeImageSourceProperty);
			dependencyObject.CoerceValue(LargeImageResourceKeyProperty);
			dependencyObject.CoerceValue(LargeImageTextProperty);
			dependencyObject.CoerceValue(LargeImageFontFamilyProperty);
		}

		/// <summary>
		/// Precedence is resource, then LargeImage, then text with font family, then the base
		/// value. For example, with LargeImage null, text "A" and a font family set, the result is
		/// ImageResource.FromText("A", family).CreateImageSource().
		/// </summary>
		private static object CoerceLargeImageSource(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageSource(dependencyObject, LargeImageResourceProperty,
					LargeImageProperty, LargeImageTextProperty,
					LargeImageFontFamilyProperty, baseValue);
		}

		private static object CoerceLargeImageResourceKey(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageResourceKey(dependencyObject, LargeImageProperty,
					baseValue);
		}

		/// <summary>
		/// Only FrameworkElement targets can hold a resource reference. On any other
		/// DependencyObject the cast yields null and the key has no effect.
		/// </summary>
		private static void OnLargeImageResourceKeyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			OnResourceKeyChanged(dependencyObject as FrameworkElement,
					LargeImageResourceProperty, e.NewValue);
		}

		private static object CoerceLargeImageText(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageText(dependencyObject, LargeImageProperty, baseValue);
		}

		private static object CoerceLargeImageFontFamily(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageFontFamily(dependencyObject, LargeImageProperty, baseValue);
		}

		/// <summary>
		/// Small-image counterpart of LargeImageSourceProperty, resolved by CoerceSmallImageSource
		/// in the same precedence order.
		/// </summary>
		static readonly DependencyProperty SmallImageSourceProperty
				= DependencyProperty.RegisterAttached("SmallImageSource",
					typeof(ImageSource), typeof(Image), new PropertyMetadata(null,
						OnSmallImageSourceChanged, CoerceSmallImageSource));

		public static readonly DependencyProperty SmallImageProperty
				= DependencyProperty.RegisterAttached("SmallImage", typeof(object),
					typeof(Image), new PropertyMetadata(null, OnSmallImageChanged));

		/// <summary>
		/// Receives the dynamic resource reference for SmallImageResourceKey and triggers
		/// re-coercion of the small inputs when it resolves.
		/// </summary>
		static readonly DependencyProperty SmallImageResourceProperty
				= DependencyProperty.RegisterAttached("SmallImageResource",
					typeof(object), typeof(Image), new PropertyMetadata(null,
						OnSmallImageChanged));

		public static readonly DependencyProperty SmallImageResourceKeyProperty
				= DependencyProperty.RegisterAttached("SmallImageResourceKey",
					typeof(object), typeof(Image), new PropertyMetadata(null,
						OnSmallImageResourceKeyChanged, CoerceSmallImageResourceKey));

		public static readonly DependencyProperty SmallImageTextProperty
				= DependencyProperty.RegisterAttached("SmallImageText", typeof(string),
					typeof(Image), new PropertyMetadata(null, OnSmallImageChanged,
						CoerceSmallImageText));

		public static readonly DependencyProperty SmallImageFontFamilyProperty
				= DependencyProperty.RegisterAttached("SmallImageFontFamily",
					typeof(FontFamily), typeof(Image), new PropertyMetadata(null,
						OnSmallImageChanged, CoerceSmallImageFontFamily));

		public static void SetSmallImage(DependencyObject dependencyObject, object value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(SmallImageProperty, value);
		}

		public static object GetSmallImage(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return dependencyObject.GetValue(SmallImageProperty);
		}

		public static void SetSmallImageResourceKey(DependencyObject dependencyObject, object value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(SmallImageResourceKeyProperty, value);
		}

		public static object GetSmallImageResourceKey(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return dependencyObject.GetValue(SmallImageResourceKeyProperty);
		}

		public static void SetSmallImageText(DependencyObject dependencyObject, string value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(SmallImageTextProperty, value);
		}

		public static string GetSmallImageText(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (string)dependencyObject.GetValue(SmallImageTextProperty);
		}

		public static void SetSmallImageFontFamily(DependencyObject dependencyObject, FontFamily value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(SmallImageFontFamilyProperty, value);
		}

		public static FontFamily GetSmallImageFontFamily(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (FontFamily)dependencyObject.GetValue(SmallImageFontFamilyProperty);
		}

		/// <summary>
		/// Only the small Icon properties of six ribbon control types receive the small image.
		/// Image, MenuItem, ImageButton and the other controls are fed solely from the large side.
		/// </summary>
		private static void OnSmallImageSourceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			OnImageSourceChanged(dependencyObject, (ImageSource)e.NewValue, new[] {
				Button.IconProperty, CheckBox.IconProperty, DropDownButton.IconProperty,
				InRibbonGallery.IconProperty, RadioButton.IconProperty,
				ToggleButton.IconProperty });
		}

		/// <summary>
		/// Same re-coercion fan-out as OnLargeImageChanged, applied to the small-image properties.
		/// </summary>
		private static void OnSmallImageChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			dependencyObject.CoerceValue(SmallImageSourceProperty);
			dependencyObject.CoerceValue(SmallImageResourceKeyProperty);
			dependencyObject.CoerceValue(SmallImageTextProperty);
			dependencyObject.CoerceValue(SmallImageFontFamilyProperty);
		}

		private static object CoerceSmallImageSource(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageSource(dependencyObject, SmallImageResourceProperty,
					SmallImageProperty, SmallImageTextProperty,
					SmallImageFontFamilyProperty, baseValue);
		}

		private static object CoerceSmallImageResourceKey(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageResourceKey(dependencyObject, SmallImageProperty,
					baseValue);
		}

		private static void OnSmallImageResourceKeyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			OnResourceKeyChanged(dependencyObject as FrameworkElement,
					SmallImageResourceProperty, e.NewValue);
		}

		private static object CoerceSmallImageText(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageText(dependencyObject, SmallImageProperty, baseValue);
		}

		private static object CoerceSmallImageFontFamily(DependencyObject dependencyObject, object baseValue)
		{
			return CoerceImageFontFamily(dependencyObject, SmallImageProperty, baseValue);
		}

		/// <summary>
		/// Default pen thickness used for geometry images when no ancestor sets
		/// ImageBorderThickness.
		/// </summary>
		private const double DefaultImageBorderThickness = 1;

		/// <summary>
		/// Inherits, so setting it on a container restyles geometry images in descendants whose
		/// value changes through inheritance. The default fill is white.
		/// </summary>
		public static readonly DependencyProperty ImageFillBrushProperty
				= DependencyProperty.RegisterAttached("ImageFillBrush", typeof(Brush),
					typeof(Image), new FrameworkPropertyMetadata(Brushes.White,
						FrameworkPropertyMetadataOptions.Inherits,
						OnImagePropertyChanged));

		/// <summary>
		/// Inherited pen brush for geometry images, with a black default.
		/// </summary>
		public static readonly DependencyProperty ImageBorderBrushProperty
				= DependencyProperty.RegisterAttached("ImageBorderBrush", typeof(Brush),
					typeof(Image), new FrameworkPropertyMetadata(Brushes.Black,
						FrameworkPropertyMetadataOptions.Inherits,
						OnImagePropertyChanged));

		public static readonly DependencyProperty ImageBorderThicknessProperty
				= DependencyProperty.RegisterAttached("ImageBorderThickness",
					typeof(double), typeof(Image), new FrameworkPropertyMetadata(
						DefaultImageBorderThickness,
						FrameworkPropertyMetadataOptions.Inherits,
						OnImagePropertyChanged));

		public static Brush GetImageBorderBrush(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (Brush)dependencyObject.GetValue(ImageBorderBrushProperty);
		}

		public static void SetImageBorderBrush(DependencyObject dependencyObject, Brush value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(ImageBorderBrushProperty, value);
		}

		public static double GetImageBorderThickness(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (double)dependencyObject.GetValue(ImageBorderThicknessProperty);
		}

		public static void SetImageBorderThickness(DependencyObject dependencyObject, double value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(ImageBorderThicknessProperty, value);
		}

		public static Brush GetImageFillBrush(DependencyObject dependencyObject)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			return (Brush)dependencyObject.GetValue(ImageFillBrushProperty);
		}

		public static void SetImageFillBrush(DependencyObject dependencyObject, Brush value)
		{
			if (dependencyObject == null) throw new ArgumentNullException(nameof(dependencyObject));
			dependencyObject.SetValue(ImageFillBrushProperty, value);
		}

		/// <summary>
		/// Only the properties reported by GetImageSourceProperties are restyled, so unknown
		/// control types are left alone. ApplyGeometryBindings returns the same instance when it
		/// could edit the image in place, and then no write is needed. A different instance means a
		/// sealed image was cloned. SetCurrentValue stores that clone without replacing an existing
		/// binding or local value source.
		/// </summary>
		private static void OnImagePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			foreach (var property in GetImageSourceProperties(dependencyObject))
			{
				var baseValue = dependencyObject.GetValue(property);
				var newValue = ApplyGeometryBindings(dependencyObject, baseValue);

				if (baseValue != newValue)
					dependencyObject.SetCurrentValue(property, newValue);
			}
		}

		/// <summary>
		/// Shared coercion for both sizes. An empty string or a null font family skips the text
		/// branch. If nothing else is set, the base value is returned unchanged, which is normally
		/// null.
		/// </summary>
		private static object CoerceImageSource(DependencyObject dependencyObject, DependencyProperty imageResourceProperty, DependencyProperty imageProperty, DependencyProperty textProperty, DependencyProperty fontFamilyProperty, object baseValue)
		{
			var resource = dependencyObject.GetValue(imageResourceProperty);

			if (resource != null)
				return ImageResource.CreateImageSource(resource);

			var source = dependencyObject.GetValue(imageProperty);

			if (source != null)
				return ImageResource.CreateImageSource(source);

			var text = (string)dependencyObject.GetValue(textProperty);
			var fontFamily = (FontFamily)dependencyObject.GetValue(fontFamilyProperty);

			if (!string.IsNullOrEmpty(text) && fontFamily != null)
				return ImageResource.FromText(text, fontFamily).CreateImageSource();

			return baseValue;
		}

		/// <summary>
		/// An explicitly set key always wins. Otherwise the key comes from an ImageResource in the
		/// image property, and any other object yields null.
		/// </summary>
		private static object CoerceImageResourceKey(DependencyObject dependencyObject, DependencyProperty imageProperty, object baseValue)
		{
			var imageResourceKey = baseValue;

			if (baseValue == null)
			{
				var imageResource = dependencyObject.GetValue(imageProperty) as ImageResource;

				if (imageResource == null)
					return null;

				imageResourceKey = imageResource.ResourceKey;
			}

			return imageResourceKey;
		}

		/// <summary>
		/// Same fallback rule as CoerceImageResourceKey, reading ImageResource.Text instead of the
		/// key.
		/// </summary>
		private static object CoerceImageText(DependencyObject dependencyObject, DependencyProperty imageProperty, object baseValue)
		{
			var imageText = baseValue;

			if (baseValue == null)
			{
				var imageResource = dependencyObject.GetValue(imageProperty) as ImageResource;

				if (imageResource == null)
					return null;

				imageText = imageResource.Text;
			}

			return imageText;
		}

		/// <summary>
		/// Same fallback rule again, reading ImageResource.FontFamily.
		/// </summary>
		private static object CoerceImageFontFamily(DependencyObject dependencyObject, DependencyProperty imageProperty, object baseValue)
		{
			var imageFontFamily = baseValue;

			if (baseValue == null)
			{
				var imageResource = dependencyObject.GetValue(imageProperty) as ImageResource;

				if (imageResource == null)
					return null;

				imageFontFamily = imageResource.FontFamily;
			}

			return imageFontFamily;
		}

		/// <summary>
		/// SetResourceReference makes the resource property follow a dynamic resource lookup from
		/// the element. A null key clears that reference and any value, so the resource input drops
		/// out of precedence.
		/// </summary>
		private static void OnResourceKeyChanged(FrameworkElement element, DependencyProperty resourceProperty, object resourceKey)
		{
			if (element != null)
			{
				if (resourceKey != null)
					element.SetResourceReference(resourceProperty, resourceKey);
				else
					element.ClearValue(resourceProperty);
			}
		}

		/// <summary>
		/// Only a DrawingImage whose Drawing is a single GeometryDrawing is changed. Bitmaps,
		/// drawing groups and null pass through untouched.
		/// </summary>
		private static object ApplyGeometryBindings(DependencyObject dependencyObject, object imageSource)
		{
			var image = imageSource as DrawingImage;
			var geometryDrawing = image?.Drawing as GeometryDrawing;

			if (geometryDrawing != null)
			{
				// Sealed (frozen) freezables cannot be modified, so the image is cloned first. The
				// local geometryDrawing still points at the original frozen drawing, so the next
				// check also clones it and attaches the copy to the cloned image.
				if (image.IsSealed)
					imageSource = image = image.Clone();

				if (geometryDrawing.IsSealed)
					image.Drawing = geometryDrawing = geometryDrawing.Clone();

				// A drawing without a pen gets a new one so the border brush and thickness have
				// somewhere to go.
				if (geometryDrawing.Pen == null)
					geometryDrawing.Pen = new Pen();

				// An unsealed image is edited in place, so every element sharing that same
				// instance shows these brushes too.
				geometryDrawing.Brush = GetImageFillBrush(dependencyObject);
				geometryDrawing.Pen.Brush = GetImageBorderBrush(dependencyObject);
				geometryDrawing.Pen.Thickness = GetImageBorderThickness(dependencyObject);
			}

			return imageSource;
		}

		/// <summary>
		/// The type tests run in order and the first match wins. A type that matches more than one
		/// test gets only the properties of the earliest match. Anything unmatched returns an empty
		/// sequence, making OnImagePropertyChanged a no-op.
		/// </summary>
		private static IEnumerable<DependencyProperty> GetImageSourceProperties(DependencyObject dependencyObject)
		{
			if (dependencyObject is System.Windows.Controls.Image)
				return new[] { System.Windows.Controls.Image.SourceProperty };

			if (dependencyObject is System.Windows.Controls.MenuItem)
				return new[] { System.Windows.Controls.MenuItem.IconProperty };

			if (dependencyObject is ImageButton)
				return new[] { ImageButton.ImageSourceProperty, ImageButton.HoverImageSourceProperty, ImageButton.PressedImageSourceProperty, ImageButton.DisabledImageSourceProperty };

			if (dependencyObject is Button)
				return new[] { Button.LargeIconProperty, Button.IconProperty };

			if (dependencyObject is CheckBox)
				return new[] { CheckBox.LargeIconProperty, CheckBox.IconProperty };

			if (dependencyObject is DropDownButton)
				return new[] { DropDownButton.LargeIconProperty, DropDownButton.IconProperty };

			if (dependencyObject is InRibbonGallery)
				return new[] { InRibbonGallery.LargeIconProperty, InRibbonGallery.IconProperty };

			if (dependencyObject is RadioButton)
				return new[] { RadioButton.LargeIconProperty, RadioButton.IconProperty };

			if (dependencyObject is ToggleButton)
				return new[] { ToggleButton.LargeIconProperty, ToggleButton.IconProperty };

			if (dependencyObject is RibbonGroupBox)
				return new[] { RibbonGroupBox.IconProperty };

			if (dependencyObject is RibbonControl)
				return new[] { RibbonControl.IconProperty };

			if (dependencyObject is TextBox)
				return new[] { TextBox.IconProperty };

			if (dependencyObject is ComboBox)
				return new[] { ComboBox.IconProperty };

			if (dependencyObject is ScreenTip)
				return new[] { ScreenTip.ImageProperty };

			return Enumerable.Empty<DependencyProperty>();
		}
	}
}
