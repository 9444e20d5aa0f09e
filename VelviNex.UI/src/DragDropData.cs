/*
 * Wraps a WPF IDataObject, forwards every IDataObject call to it, and adds typed readers for file
 * lists, bitmaps, text, URLs and model data, along with effects and target settings for a drop.
 * When nothing usable is present, the readers return an empty list, an empty string or null. URLs
 * are decoded from three browser formats in a fixed order. Model data is stored as a list of
 * IModelData under the ModelDataFactory name and is filtered by type on read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VelviNex.UI
{
	public class DragDropData : IDragDropData, IDataObject
	{
		#region IDragDropData Members

		public IDataObject DataObject { get; }

		public DragDropEffects Effects { get; set; }

		#endregion

		#region IModelData Members

		public System.Collections.IEnumerable? TargetCollection { get; set; }

		public object? TargetItem { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Starts with a new empty DataObject and, unless told otherwise, with all effects allowed.
		/// </summary>
		public DragDropData(DragDropEffects effects = DragDropEffects.All)
			: this(new DataObject(), effects)
		{
		}

		public DragDropData(IDataObject dataObject, DragDropEffects effects = DragDropEffects.All)
		{
			DataObject = dataObject ?? throw new ArgumentNullException(nameof(dataObject));
			Effects = effects;
		}

		#endregion

		#region IDataObject Members

		public object GetData(string format)
		{
			return DataObject.GetData(format);
		}

		public object GetData(Type format)
		{
			return DataObject.GetData(format);
		}

		public object GetData(string format, bool autoConvert)
		{
			return DataObject.GetData(format, autoConvert);
		}

		public bool GetDataPresent(string format)
		{
			return DataObject.GetDataPresent(format);
		}

		public bool GetDataPresent(Type format)
		{
			return DataObject.GetDataPresent(format);
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			return DataObject.GetDataPresent(format, autoConvert);
		}

		public string[] GetFormats()
		{
			return DataObject.GetFormats();
		}

		public string[] GetFormats(bool autoConvert)
		{
			return DataObject.GetFormats(autoConvert);
		}

		public void SetData(object data)
		{
			DataObject.SetData(data);
		}

		public void SetData(string format, object data)
		{
			DataObject.SetData(format, data);
		}

		public void SetData(Type format, object data)
		{
			DataObject.SetData(format, data);
		}

		public void SetData(string format, object data, bool autoConvert)
		{
			DataObject.SetData(format, data, autoConvert);
		}

		#endregion

		#region File Data Members

		public bool ContainsFileDropList()
		{
			return GetDataPresent(DataFormats.FileDrop, false);
		}

		public System.Collections.Generic.ICollection<string> GetFileDropList()
		{
			var list = new System.Collections.Generic.List<string>();
			// With auto conversion, file drop data comes back as a string array, which implements
			// IList<string>; any other data, or none, leaves the list empty.
			if (GetData(DataFormats.FileDrop, true) is System.Collections.Generic.IList<string> fileList)
			{
				list.AddRange(fileList);
			}
			return list;
		}

		#endregion

		#region Image Data Members

		public bool ContainsImage()
		{
			return GetDataPresent(DataFormats.Bitmap, false);
		}

		public BitmapSource? GetImage()
		{
			// The as cast yields null when no bitmap is present or the data is not a BitmapSource.
			return GetData(DataFormats.Bitmap, true) as BitmapSource;
		}

		#endregion

		#region Text Data Members

		public bool ContainsText(TextDataFormat format)
		{
			string textDataFormat = GetTextDataFormat(format);
			return GetDataPresent(textDataFormat, false);
		}

		public string GetText(TextDataFormat format)
		{
			string textDataFormat = GetTextDataFormat(format);
			// Missing text is returned as an empty string instead of null.
			return (string?)GetData(textDataFormat, false) ?? string.Empty;
		}

		private static string GetTextDataFormat(TextDataFormat format)
		{
			switch (format)
			{
				case TextDataFormat.CommaSeparatedValue:
					return DataFormats.CommaSeparatedValue;
				case TextDataFormat.Html:
					return DataFormats.Html;
				case TextDataFormat.Rtf:
					return DataFormats.Rtf;
				case TextDataFormat.Text:
					return DataFormats.Text;
				case TextDataFormat.UnicodeText:
					return DataFormats.UnicodeText;
				case TextDataFormat.Xaml:
					return DataFormats.Xaml;
				default:
					throw new InvalidEnumArgumentException("format", (int)format, typeof(TextDataFormat));
			}
		}

		#endregion

		#region Url Data Members

		/// <summary>
		/// Additional drag formats supported by IE and FireFox.
		/// </summary>
		public bool ContainsUrl()
		{
			return GetDataPresent("IESiteModeToUrl")           // https://blogs.msdn.microsoft.com/ie/2009/08/27/ie8-introduces-webslices-activex-controls-more/
				|| GetDataPresent("text/x-moz-url")            // https://stackoverflow.com/questions/9826924/moz-url-format
				|| GetDataPresent("UniformResourceLocatorW");  // https://docs.microsoft.com/en-us/dotnet/api/system.windows.dataformats.uniformresourcelocatorw
		}

		public (Uri? Uri, string? Title) GetUrl()
		{
			Uri? uri;
			string? title;
			// The branches test the same formats in the same order as ContainsUrl, so the first
			// format present decides how the stream is parsed.
			if (GetDataPresent("IESiteModeToUrl"))
			{
				// Each format's data is read as a MemoryStream, decoded as UTF-16 little-endian;
				// the reader leaves the stream open, and the stream's own using disposes it.
				using var memoryStream = (MemoryStream)GetData("IESiteModeToUrl");
				using var reader = new StreamReader(memoryStream, Encoding.Unicode, false, 1024, true);
				memoryStream.Position = 0; // Encoding.GetPreamble not working with StreamReader?
				// The first null-terminated run is the URI and the next one is the title.
				uri = new Uri(ReadTerminatedString(reader));
				title = ReadTerminatedString(reader);
			}
			else if (GetDataPresent("text/x-moz-url"))
			{
				using var memoryStream = (MemoryStream)GetData("text/x-moz-url");
				using var reader = new StreamReader(memoryStream, Encoding.Unicode, false, 1024, true);
				memoryStream.Position = 0; // Encoding.GetPreamble not working with StreamReader?
				// Here the URI ends at a newline and the title runs to the next null character or
				// the end, so the characters U, newline, T yield URI text U and title T.
				uri = new Uri(ReadTerminatedString(reader, '\n'));
				title = ReadTerminatedString(reader);
			}
			else if (GetDataPresent("UniformResourceLocatorW"))
			{
				using var memoryStream = (MemoryStream)GetData("UniformResourceLocatorW");
				using var reader = new StreamReader(memoryStream, Encoding.Unicode, false, 1024, true);
				memoryStream.Position = 0; // Encoding.GetPreamble not working with StreamReader?
				uri = new Uri(ReadTerminatedString(reader));
				// This format carries only the URI, so the title comes from the fallback below.
				title = null;
			}
			else
			{
				uri = null;
				title = null;
			}

			// An empty title falls back to the URI's host, or to the whole URI text when the host
			// is empty; with no URI, both values are null.
			return (uri, string.IsNullOrEmpty(title) ? (string.IsNullOrEmpty(uri?.Host) ? uri?.ToString() : uri.Host) : title);
		}

		private static string? ReadTerminatedString(TextReader reader, char? breakAt = null)
		{
			// Appends characters until Read returns zero (a null character) or less (end of
			// stream), or until breakAt is met; with no breakAt, only those two stop it. An empty
			// run gives null.
			var stringBuilder = new StringBuilder();
			int character;

			// Read string until '\0' (0), '\n' (10) or EOF (-1);
			while (((character = reader.Read()) > 0) && (character != breakAt))
			{
				stringBuilder.Append((char)character);
			}

			return stringBuilder.Length == 0 ? null : stringBuilder.ToString();
		}

		#endregion

		#region Model Data Members

		public bool ContainsModelData()
		{
			return GetDataPresent(ModelDataFactory.Name);
		}

		public bool ContainsModelData<TItem>()
		{
			return ContainsModelData<System.Collections.IEnumerable, TItem>();
		}

		public bool ContainsModelData<TCollection, TItem>()
			where TCollection : System.Collections.IEnumerable
		{
			// True only when the format is present and at least one stored entry matches both type
			// arguments.
			return ContainsModelData() && GetModelData<TCollection, TItem>().Count > 0;
		}

		public System.Collections.Generic.ICollection<IModelData> GetModelData()
		{
			return new System.Collections.Generic.List<IModelData>(GetModelData<System.Collections.IEnumerable, object>());
		}

		public System.Collections.Generic.ICollection<IModelData<System.Collections.IEnumerable, TItem>> GetModelData<TItem>()
		{
			return GetModelData<System.Collections.IEnumerable, TItem>();
		}

		public System.Collections.Generic.ICollection<IModelData<TCollection, TItem>> GetModelData<TCollection, TItem>()
			where TCollection : System.Collections.IEnumerable
		{
			var list = new System.Collections.Generic.List<IModelData<TCollection, TItem>>();
			// Reads without auto conversion; data that is not a list of IModelData yields an empty
			// result.
			if (GetData(ModelDataFactory.Name, false) is System.Collections.Generic.IList<IModelData> dataList)
			{
				// OfType keeps only the entries whose runtime type implements the requested
				// generic interface and drops the rest.
				list.AddRange(dataList.OfType<IModelData<TCollection, TItem>>());
			}
			return list;
		}

		#endregion
	}
}
