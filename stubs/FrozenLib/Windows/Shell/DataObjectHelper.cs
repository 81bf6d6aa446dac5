// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using FrozenLib.IO;

namespace FrozenLib.Windows.Shell
{
	/// <summary>
	/// Reads and writes the shell's formats in a WPF data object: file lists and URLs (as browsers
	/// drag them: UniformResourceLocator(W), with the link's title as the file name in
	/// FileGroupDescriptorW).
	/// </summary>
	public class DataObjectHelper
	{
		public static readonly string[] DataFormats_Files = { DataFormats.FileDrop };

		const string FormatUrlW = "UniformResourceLocatorW";
		const string FormatUrl = "UniformResourceLocator";
		const string FormatFileGroupDescriptorW = "FileGroupDescriptorW";

		readonly IDataObject dataObject;

		public DataObjectHelper(IDataObject dataObject)
		{
			if (dataObject == null) throw new ArgumentNullException("dataObject");
			this.dataObject = dataObject;
		}

		/// <summary>
		/// The dropped or copied files, or null when there are none; paths that are not absolute
		/// local paths are left out.
		/// </summary>
		public LocalPath[] GetFiles()
		{
			if (!dataObject.GetDataPresent(DataFormats.FileDrop)) return null;
			var files = dataObject.GetData(DataFormats.FileDrop) as string[];
			if (files == null) return null;
			return files.Select(LocalPath.TryParse).Where(i => i != null).ToArray();
		}

		/// <summary>
		/// The URL, or null when there is none or it is not an absolute URI.
		/// </summary>
		public Uri GetUri()
		{
			var text = ReadString(FormatUrlW, Encoding.Unicode) ?? ReadString(FormatUrl, Encoding.Default);
			if (text == null) return null;
			Uri uri;
			return Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri) ? uri : null;
		}

		/// <summary>
		/// The title that came with the URL (the name of its .url file), or null.
		/// </summary>
		public string GetUriText()
		{
			if (!dataObject.GetDataPresent(FormatFileGroupDescriptorW)) return null;
			var stream = dataObject.GetData(FormatFileGroupDescriptorW) as MemoryStream;
			if (stream == null) return null;
			var data = stream.ToArray();
			// FILEGROUPDESCRIPTORW: the item count, then FILEDESCRIPTORW whose cFileName (260
			// wide characters) starts 72 bytes in.
			const int nameOffset = 4 + 72;
			if (data.Length < nameOffset + 2 || BitConverter.ToInt32(data, 0) < 1) return null;
			var name = Encoding.Unicode.GetString(data, nameOffset, Math.Min(520, data.Length - nameOffset));
			var end = name.IndexOf('\0');
			if (end >= 0) name = name.Substring(0, end);
			if (name.EndsWith(".url", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4);
			return name.Length == 0 ? null : name;
		}

		/// <summary>
		/// Puts the URL in both URL formats and as text.
		/// </summary>
		public void SetUri(Uri uri)
		{
			if (uri == null) throw new ArgumentNullException("uri");
			var text = uri.ToString();
			dataObject.SetData(FormatUrlW, new MemoryStream(Encoding.Unicode.GetBytes(text + "\0")));
			dataObject.SetData(FormatUrl, new MemoryStream(Encoding.Default.GetBytes(text + "\0")));
			dataObject.SetData(DataFormats.UnicodeText, text);
		}

		string ReadString(string format, Encoding encoding)
		{
			if (!dataObject.GetDataPresent(format)) return null;
			var data = dataObject.GetData(format);
			var stream = data as MemoryStream;
			if (stream == null) return data as string;
			var text = encoding.GetString(stream.ToArray());
			var end = text.IndexOf('\0');
			return end >= 0 ? text.Substring(0, end) : text;
		}
	}
}
