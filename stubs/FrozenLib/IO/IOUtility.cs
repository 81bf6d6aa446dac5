// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FrozenLib.IO
{
	/// <summary>
	/// Loads and saves values as XML with XmlSerializer (the *Xml classes, configs, commands).
	/// </summary>
	public static class IOUtility
	{
		static XmlSerializerNamespaces NoNamespaces()
		{
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);
			return namespaces;
		}

		public static T LoadFrom<T>(LocalPath filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			using (var stream = File.OpenRead(filePath))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		/// <summary>
		/// Writes indented UTF-8 XML; the file's folder is created when it is missing.
		/// </summary>
		public static void SaveTo<T>(T value, LocalPath filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			var parent = filePath.Parent;
			if (parent != null) parent.SetDirectoryExists();
			var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
			using (var writer = XmlWriter.Create(filePath, settings))
			{
				new XmlSerializer(typeof(T)).Serialize(writer, value, NoNamespaces());
			}
		}

		public static T LoadFromString<T>(string xml)
		{
			if (xml == null) throw new ArgumentNullException("xml");
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// One line of XML without declaration, so it can stand inside a name or an id.
		/// </summary>
		public static string SaveToString<T>(T value)
		{
			var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
			var text = new StringWriter();
			using (var writer = XmlWriter.Create(text, settings))
			{
				new XmlSerializer(typeof(T)).Serialize(writer, value, NoNamespaces());
			}
			return text.ToString();
		}
	}

	public static class StreamUtility
	{
		/// <summary>
		/// Reads the stream to its end, or only its first maxLength bytes.
		/// </summary>
		public static byte[] ReadToEnd(Stream stream, int maxLength)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			var result = new MemoryStream();
			var buffer = new byte[81920];
			int read;
			while (result.Length < maxLength
				&& (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, maxLength - result.Length))) > 0)
			{
				result.Write(buffer, 0, read);
			}
			return result.ToArray();
		}

		public static byte[] ReadToEnd(WebResponse response, int maxLength)
		{
			if (response == null) throw new ArgumentNullException("response");
			using (var stream = response.GetResponseStream())
			{
				return ReadToEnd(stream, maxLength);
			}
		}
	}

	public static class CommandLineBuilder
	{
		/// <summary>
		/// One argument as Windows programs read it back (CommandLineToArgvW): quoted when empty or
		/// when it holds a space, tab or quote; quotes and the backslashes before them escaped.
		/// </summary>
		public static string ToCommandLine(string argument)
		{
			if (argument == null) throw new ArgumentNullException("argument");
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
				return argument;

			var result = new StringBuilder("\"");
			int backslashes = 0;
			foreach (var c in argument)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				// Backslashes before a quote are doubled and the quote escaped; others stay as they are.
				result.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				result.Append(c);
				backslashes = 0;
			}
			// Backslashes before the closing quote are doubled.
			result.Append('\\', backslashes * 2);
			result.Append('"');
			return result.ToString();
		}
	}
}
