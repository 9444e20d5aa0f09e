/*
 * Describes an image by one of several sources: a ready image, a URI, a glyph string in a font, or
 * a shared resource key. The instance CreateImageSource picks the first configured source,
 * converts it, and stores the result in Image so later calls reuse it. The static
 * CreateImageSource converts any supported object, and GetTextGeometry outlines text in a font for
 * the glyph case.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace VelviNex.UI
{
	public class ImageResource
	{
		public object? Image { get; set; }

		public object? ResourceKey { get; set; }

		public Uri? Uri { get; set; }
		
		public string? Text { get; set; }
		
		public FontFamily? FontFamily { get; set; }

		public static ImageResource FromEmbeddedResource(string resourceName)
		{
			// GetCallingAssembly here resolves to the assembly whose code called this overload, so
			// that assembly's resources are the ones addressed.
			return FromEmbeddedResource(Assembly.GetCallingAssembly(), resourceName);
		}

		public static ImageResource FromEmbeddedResource(Assembly assembly, string resourceName)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}
			return FromEmbeddedResource(assembly.GetName().Name!, resourceName);
		}

		public static ImageResource FromEmbeddedResource(string assemblyName, string resourceName)
		{
			// Builds a relative pack URI: for assembly Foo and resource Images/a.png it is
			// /Foo;component/Images/a.png.
			Uri uri = new Uri("/" + assemblyName + ";component/" + resourceName, UriKind.Relative);
			return new ImageResource
			{
				Uri = uri
			};
		}

		public static ImageResource FromSharedResource(object resourceKey)
		{
			return new ImageResource
			{
				ResourceKey = resourceKey
			};
		}

		public static ImageResource FromText(string text, string fontFamilyName)
		{
			return FromText(text, new FontFamily(fontFamilyName));
		}

		public static ImageResource FromText(string text, Uri fontFamilyUri, string fontFamilyName)
		{
			return FromText(text, new FontFamily(fontFamilyUri, fontFamilyName));
		}

		public static ImageResource FromText(string text, FontFamily fontFamily)
		{
			return new ImageResource
			{
				Text = text,
				FontFamily = fontFamily
			};
		}

		/// <summary>
		/// Creates the <see cref="ImageSource"/>.
		/// Image -> Uri -> FontFamily + Text -> ResourceKey.
		/// </summary>
		public ImageSource CreateImageSource()
		{
			// Once Image is set, later changes to Uri, Text, FontFamily or ResourceKey have no
			// effect, since this branch is skipped.
			if (Image == null)
			{
				if (Uri != null)
				{
					Image = CreateImageSource(Uri);
				}
				else if ((FontFamily != null) && !string.IsNullOrEmpty(Text))
				{
					// The glyph outline is filled in black by the geometry conversion below.
					Image = CreateImageSource(GetTextGeometry(Text!, FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal));
				}
				else if (ResourceKey != null)
				{
					// TryFindResource returns null when the key is missing, which is reported by name.
					Image = CreateImageSource(System.Windows.Application.Current.TryFindResource(ResourceKey)
						?? throw new InvalidOperationException($"The shared resource '{ResourceKey}' was not found."));
				}
				else
				{
					throw new InvalidOperationException("The image resource has not been configured.");
				}
			}

			// Image holds either a converted result, which is returned as is, or a value assigned
			// directly, which is converted here on each call.
			return CreateImageSource(Image);
		}

		/// <summary>
		/// Converts from <see cref="object"/> to <see cref="ImageSource"/>.
		/// string -> Uri -> ImageSource -> Drawing -> Geometry -> ImageResource -> Exception.
		/// </summary>
		public static ImageSource CreateImageSource(object source)
		{
			// Special case when a Uri is implied.
			if (source is string s && !string.IsNullOrEmpty(s))
			{
				// An empty string is not taken as a URI; it matches no later case and ends in the
				// ArgumentException.
				return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
			}

			// Generic converter from an absolute or relative Uri.
			if (source is Uri uri)
			{
				return new BitmapImage(uri);
			}

			// Either the ImageSource or Drawing can be passed directly.
			if (source is ImageSource imageSource)
			{
				return imageSource;
			}

			if (source is Drawing drawing)
			{
				return new DrawingImage(drawing);
			}

			// Special case for getting the FontAwesome icon...
			if (source is Geometry geometry)
			{
				return new DrawingImage(new GeometryDrawing
				{
					Geometry = geometry,
					Brush = Brushes.Black
				});
			}

			// We support nested ImageResources.
			if (source is ImageResource resource)
			{
				// A nested resource resolves through its own source order and caches the result in
				// its own Image.
				return resource.CreateImageSource();
			}

			throw new ArgumentException("Cannot convert from " + source.GetType().FullName + " to ImageSource.", nameof(source));
		}

		internal static Geometry GetTextGeometry(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize = 32d)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new ArgumentException("text cannot be empty.", nameof(text));
			}
			if (fontFamily is null)
			{
				throw new ArgumentNullException(nameof(fontFamily));
			}

#pragma warning disable CS0618 // Type or member is obsolete
			// Maps each character to a glyph index, with unmapped characters getting glyph 0, and
			// spaces the glyphs by advance width times fontSize. At the default size of 32, a
			// glyph with advance width 0.5 moves the pen 16 units. The run starts at the origin,
			// and BuildGeometry returns its outline.
			if (new Typeface(fontFamily, fontStyle, fontWeight, fontStretch).TryGetGlyphTypeface(out var gtf))
			{
				var indices = new ushort[text.Length];
				var advances = new double[text.Length];
				for (int n = 0; n < text.Length; n++)
				{
					_ = gtf.CharacterToGlyphMap.TryGetValue(text[n], out var glyph);
					indices[n] = glyph;
					advances[n] = gtf.AdvanceWidths[glyph] * fontSize;
				}
				var gr = new GlyphRun(gtf, 0, false, fontSize, 1, indices, new Point(0, 0), advances, null, null, null, null, null, null);
				return gr.BuildGeometry();
			}
#pragma warning restore CS0618 // Type or member is obsolete
			// A font without a loadable glyph typeface cannot be outlined, so the call fails.
			throw new InvalidOperationException($"GlyphTypeface could not be loaded for font {fontFamily}");
		}
	}
}
