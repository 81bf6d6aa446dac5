/*
 * Turns a search-result URI back into a reusable command template by finding the search keyword
 * inside it. The keyword is tried in each configured encoding and then raw. The first form found
 * in the result URI is replaced by a placeholder naming the input variable and its encoding. The
 * part the result shares with the home URI is kept as literal text, and the rest is wrapped in a
 * {1?<...>} section.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using FrozenLib;
using FrozenLib.IO;
using FrozenLib.Collections;
using FrozenLib.Model.UIModel;
using FrozenLib.Threading;
using FrozenLib.Wpf;
using O2Handler.Components;
using O2Handler.Wpf.PreviewUIs;
using O2Lib;
using O2Lib.Components;
using o=O2Lib.NodeProperties;

using HttpUtility = System.Web.HttpUtility;

namespace O2Handler.Components
{
	public class UriCommandBuilder
	{
		private static readonly Encoding[] encodingsDefault;

		static UriCommandBuilder()
		{
			// The order of this list is the order in which keyword encodings are tried, so UTF-8
			// wins when several forms match.
			var encodingNames = new[] { "UTF-8", "UTF-16", "EUC-JP", "SHIFT_JIS", "ISO-2022-JP" };
			encodingsDefault = ListExt.IgnoreErrorsSelect(encodingNames,
				i => Encoding.GetEncoding(i)).ToArray();
			// Default is created last, after encodingsDefault is assigned, so its encodings field
			// initializer picks up the filled array and not null.
			Default = new UriCommandBuilder();
		}

		public UriCommandBuilder()
		{
		}

		private Encoding[] encodings = encodingsDefault;
		private bool allowNoEncode = true;

		public Encoding[] Encodings
		{
			get { return encodings; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				encodings = value;
			}
		}

		public static readonly UriCommandBuilder Default;

		/// <summary>
		/// Webブラウザ用のURLのコマンドを作成します。
		/// </summary>
		public string Build(string homeUri, string resultUri, string keyword)
		{
			if (homeUri == null)
				throw new ArgumentNullException("homeUri");
			if (resultUri == null)
				throw new ArgumentNullException("resultUri");
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			// An empty keyword cannot be located in the URI, so no command is built.
			if (keyword.Length == 0)
				return null;

			var resultUriLower = resultUri.ToLower();
			// キーワードのエンコード候補を作成。
			var keywordCores = encodings.
				Select(i => new { Encoding = i, Text = HttpUtility.UrlEncode(keyword, i) }).
				Concat(new { Encoding = (Encoding)null, Text = keyword }.Unit().
				Where(i => allowNoEncode));
			// 結果URIからエンコードされたキーワードを含む物を探す。
			var matchedKeywordCore = keywordCores.
				Where(i => i.Text.Length != 0 && resultUriLower.Contains(i.Text.ToLower())).
				FirstOrDefault();
			if (matchedKeywordCore == null)
				return null;
			// ホームURIの最大一致数を計算する。
			var homeMatchedLength = resultUri.MakeTuple(homeUri).
				TakeWhile(i => (i.V1 == i.V2)).Count();
			// ホームURIが一致しない要素を含んでいたら、一致する最大の位置を探す。
			if (homeMatchedLength < homeUri.Length)
			{
				// The shared prefix is cut back to a separator. For example, home "a/b/c" and
				// result "a/b/d?q=k" share "a/b/", which keeps its trailing '/'. A shared "a/s?"
				// is cut before the '?' to "a/s".
				homeUri = homeUri.Substring(0, homeMatchedLength);
				var pathHead = homeUri.LastIndexOfAny(new[] { '/', '?' });
				// A shared prefix with no '/' or '?' leaves nothing usable as a home.
				if (pathHead == -1)
					homeUri = string.Empty;
				else if (homeUri[pathHead] == '/')
					homeUri = homeUri.Substring(0, pathHead + 1);
				else
					homeUri = homeUri.Substring(0, pathHead);
			}
			// With no shared prefix, the scheme and authority of the result URI are used as the
			// home, unless their normalised form is not how the result URI begins.
			if (homeUri.Length == 0 && Uri.IsWellFormedUriString(resultUri, UriKind.Absolute))
				homeUri = new UriBuilder(resultUri) { Fragment = string.Empty, Path = string.Empty, Query = string.Empty }.
					Uri.ToString();
			// Case is ignored because the scheme and host rebuilt through UriBuilder may differ in
			// case from the result URI.
			if (!resultUri.StartsWith(homeUri, StringComparison.OrdinalIgnoreCase))
				homeUri = string.Empty;
			// 変数名の作成。
			var varName = o.InputText.Name;
			// A keyword that is itself an absolute URI is bound to the Uri property instead of the
			// input text.
			if (Uri.IsWellFormedUriString(keyword, UriKind.Absolute))
				varName = o.Uri.Name;
			// 検索文字列のエンコード方式の記述。
			string encodingText;
			// A raw match uses the bare variable name. An encoded match records the encoding's web
			// name, such as UrlEncode(name,"utf-8").
			if (matchedKeywordCore.Encoding == null)
				encodingText = varName;
			else
				encodingText = string.Format(@"UrlEncode({0},""{1}"")",
					varName, matchedKeywordCore.Encoding.WebName);
			// コマンドの作成。
			if (homeUri.Length == 0)
				return resultUri.
					Replace(matchedKeywordCore.Text, ("{1:" + encodingText + "}"),
					i => char.ToLower(i));
			var sb = new StringBuilder();
			sb.Append(homeUri);
			// Everything after the home goes inside {1?< ... >}, where the placeholders leave out
			// the index.
			sb.Append("{1?<");
			// This relies on homeUri being a prefix of resultUri, which the checks above ensure.
			resultUri = resultUri.Substring(homeUri.Length);
			sb.Append(resultUri.
				Replace(matchedKeywordCore.Text, ("{" + encodingText + "}"),
				i => char.ToLower(i)));
			sb.Append(">}");
			return sb.ToString();
		}
	}
}
