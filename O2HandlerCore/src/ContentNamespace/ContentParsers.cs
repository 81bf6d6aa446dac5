/*
 * Fetches the resource behind a node's URI and turns it into a ContentDataNode using plug-in
 * parsers of three kinds (XML, text and binary), each discovered by attribute when the class is
 * constructed. Parse reads the response up to MaxLength bytes and normalizes its content type and
 * charset. It then tries the XML parsers, then the text parsers, then the binary parsers, and
 * returns the first non-null result. Within each kind, modules are chosen by content type or by
 * file name and tried from the highest priority down; a module that throws is traced and skipped.
 * CanParse is a check that downloads nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.IO;
using FrozenLib.Text;
using O2Lib;

namespace O2Handler.ContentNamespace
{
	public class ContentParsers
	{
		/// <summary>
		/// Read limit in bytes: 32 × 1024 × 1024, that is 32 MiB.
		/// </summary>
		private const int MaxLength = 33554432;
		private const string UriSchemeFile = "file";
		private const string UriSchemeHttp = "http";
		private const string UriSchemeHttps = "https";

		private readonly ModuleManager<IXmlContentParser, ContentParserInfo> xmlParsers =
			new ModuleManager<IXmlContentParser, ContentParserInfo>(typeof(XmlContentParserAttribute),
				ContentParserInfo.Create);

		private readonly ModuleManager<ITextContentParser, ContentParserInfo> textParsers =
			new ModuleManager<ITextContentParser, ContentParserInfo>(typeof(TextContentParserAttribute),
				ContentParserInfo.Create);

		private readonly ModuleManager<IBinaryContentParser, ContentParserInfo> binaryParsers =
			new ModuleManager<IBinaryContentParser, ContentParserInfo>(typeof(BinaryContentParserAttribute),
				ContentParserInfo.Create);

		public ContentParsers()
		{
			ExtensionModuleAssemblies.LoadDefaultModules(this.xmlParsers);
			ExtensionModuleAssemblies.LoadDefaultModules(this.textParsers);
			ExtensionModuleAssemblies.LoadDefaultModules(this.binaryParsers);
		}

		public bool CanParse(INode node)
		{
			var uri = NodeProperties.Uri.GetValue(node);
			if (uri == null) return false;

			var fileName = Path.GetFileName(uri.AbsolutePath);

			switch (uri.Scheme)
			{
				case ContentParsers.UriSchemeHttp:
				case ContentParsers.UriSchemeHttps:
					return true;
			}

			// A path ending in a slash gives an empty file name, which no parser is asked about.
			if (fileName == string.Empty) return false;

			return CanParseFromFileName(this.binaryParsers, fileName)
				|| CanParseFromFileName(this.textParsers, fileName)
				|| CanParseFromFileName(this.xmlParsers, fileName);
		}

		/// <summary>
		/// Returns null when the node has no URI, when neither a content type nor a file name is
		/// known, when no parser yields a result, or on any exception, which is traced as a
		/// warning.
		/// </summary>
		public ContentDataNode Parse(INode node)
		{
			var uri = NodeProperties.Uri.GetValue(node);
			if (uri == null) return null;

			try
			{
				var fileName = Path.GetFileName(uri.AbsolutePath).ToLower();
				var request = ContentParsers.CreateRequest(uri);

				string contentType = null;
				Encoding encoding;
				byte[] bytes;

				using (var response = request.GetResponse())
				{
					// If normalizing throws, contentType stays null, so parsers are then chosen by
					// file name.
					try { contentType = ContentParserInfo.NormalizeContentType(response.ContentType); }
					catch { }

					// With neither a content type nor a file name there is nothing to choose
					// parsers by, so nothing is downloaded.
					if (contentType == null && fileName == string.Empty) return null;

					encoding = GetEncoding(response);
					bytes = StreamUtility.ReadToEnd(response, MaxLength);
				}

				// Kind order decides before priority: any XML result wins over every text or
				// binary parser, whatever their priorities.
				return
					ParseXml(bytes, contentType, fileName) ??
					ParseText(bytes, contentType, encoding, fileName) ??
					ParseBinary(bytes, contentType, fileName);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceWarning(e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Only requests created as HttpWebRequest (http and https) get the User-Agent header;
		/// other schemes use the request as created.
		/// </summary>
		private static WebRequest CreateRequest(Uri uri)
		{
			var request = WebRequest.Create(uri);
			var httpRequest = request as HttpWebRequest;
			if (httpRequest != null) httpRequest.UserAgent = "O2Handler";
			return request;
		}

		/// <summary>
		/// The document is loaded lazily, once, before the first matching module runs, so no XML
		/// parsing happens when no module matches. A load error ends the loop and returns null,
		/// since no XML module can then run.
		/// </summary>
		private ContentDataNode ParseXml(byte[] bytes, string contentType, string fileName)
		{
			XmlDocument xml = null;

			foreach (var module in ContentParsers.GetModules(this.xmlParsers, contentType, fileName))
			{
				if (xml == null)
				{
					// With no resolver, external entities and DTDs are not fetched while loading.
					try { xml = new XmlDocument { XmlResolver = null }; using (var s = new MemoryStream(bytes)) { xml.Load(s); } }
					catch (Exception e) { System.Diagnostics.Trace.TraceWarning(e.ToString()); break; }
				}

				try
				{
					var result = module.GetModule(true).ParseXmlContent(xml);
					if (result != null) return result;
				}
				catch (Exception e) { System.Diagnostics.Trace.TraceWarning(e.ToString()); }
			}

			return null;
		}

		/// <summary>
		/// Uses the same lazy pattern as ParseXml: the bytes are decoded to text once, before the
		/// first matching module, and a decoding error stops the loop.
		/// </summary>
		private ContentDataNode ParseText(byte[] bytes, string contentType, Encoding contentEncoding, string fileName)
		{
			string text = null;

			foreach (var module in ContentParsers.GetModules(this.textParsers, contentType, fileName))
			{
				if (text == null)
				{
					try { text = ContentParsers.ToText(bytes, contentEncoding); }
					catch (Exception e) { System.Diagnostics.Trace.TraceWarning(e.ToString()); break; }
				}

				try
				{
					var result = module.GetModule(true).ParseTextContent(text);
					if (result != null) return result;
				}
				catch (Exception e) { System.Diagnostics.Trace.TraceWarning(e.ToString()); }
			}

			return null;
		}

		/// <summary>
		/// With no charset, the automatic decoder chooses the encoding and the text of its first
		/// decoder is used. With a charset, StreamReader decodes, and a byte order mark can still
		/// override the given encoding.
		/// </summary>
		private static string ToText(byte[] bytes, Encoding encoding)
		{
			using (var s = new MemoryStream(bytes))
			{
				if (encoding == null) return AutoTextDecoder.Default.Decode(s).FirstDecoder.Text;
				using (var r = new StreamReader(s, encoding)) return r.ReadToEnd();
			}
		}

		/// <summary>
		/// Binary modules get the raw bytes, so there is no preparation step that could stop the
		/// loop.
		/// </summary>
		private ContentDataNode ParseBinary(byte[] bytes, string contentType, string fileName)
		{
			foreach (var module in ContentParsers.GetModules(this.binaryParsers, contentType, fileName))
			{
				try
				{
					var result = module.GetModule(true).ParseBinaryContent(bytes);
					if (result != null) return result;
				}
				catch (Exception e) { System.Diagnostics.Trace.TraceWarning(e.ToString()); }
			}

			return null;
		}

		/// <summary>
		/// Returns null when the content type names no charset or an unknown one, or the response is
		/// not HTTP.
		/// </summary>
		private static Encoding GetEncoding(WebResponse response)
		{
			try
			{
				var httpResponse = response as HttpWebResponse;
				if (httpResponse != null && httpResponse.ContentType != string.Empty)
				{
					// Example: text/html; charset=utf-8 gives UTF-8. A missing charset makes
					// GetEncoding(null) throw, and that exception is swallowed here.
					return Encoding.GetEncoding(new System.Net.Mime.ContentType(httpResponse.ContentType).CharSet);
				}
			}
			catch { }

			return null;
		}

		private static bool CanParseFromFileName<TModule>(
			ModuleManager<TModule, ContentParserInfo> manager, string fileName)
		{
			foreach (var module in manager.Modules) if (module.Info.IsMatchFileName(fileName)) return true;
			return false;
		}

		private static ModuleManagerBase<TModule, ContentParserInfo>.IModuleHandle[] GetModules<TModule>(
			ModuleManager<TModule, ContentParserInfo> manager, string contentType, string fileName)
		{
			// A specific content type selects modules by their content types. No content type, or
			// application/octet-stream, selects them by file-name pattern instead.
			return ContentParsers.GetModulesAs(manager, i => contentType != null ?
				contentType != "application/octet-stream" ? i.IsMatchContentType(contentType) : i.IsMatchFileName(fileName) :
				i.IsMatchFileName(fileName));
		}

		private static ModuleManagerBase<TModule, ContentParserInfo>.IModuleHandle[] GetModulesAs<TModule>(
			ModuleManager<TModule, ContentParserInfo> manager, Predicate<ContentParserInfo> pred)
		{
			var list = new List<ModuleManagerBase<TModule, ContentParserInfo>.IModuleHandle>();

			foreach (var module in manager.Modules)
			{
				if (pred(module.Info)) list.Add(module);
			}

			// Sorting ascending and then reversing puts the highest priority first. List.Sort is
			// unstable, so the order among equal priorities is not fixed.
			list.Sort((l, r) => Comparer<double>.Default.Compare(l.Info.Priority, r.Info.Priority));
			list.Reverse();

			return list.ToArray();
		}
	}
}
