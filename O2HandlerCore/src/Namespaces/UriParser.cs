/*
 * Turns full names that begin with a lowercase scheme and "://" into Uri namespace ids, but only
 * for well-formed absolute URIs.
 */
using System;
using System.Text.RegularExpressions;
using O2Lib;
using O2Lib.Namespaces;
using System.Diagnostics.CodeAnalysis;

namespace O2Handler.Namespaces
{
	/// <summary>
	/// "uri://....、http(s)://...." 形式の文字列を UriNs の Path に直す標準 FullNameParser
	/// </summary>
	[FullNameParser]
	public class UriParser : IFullNameParser
	{
		#region IFullNameParser メンバ

		public Guid Id
		{
			get { return new Guid("9b36aab1-08c8-4f1d-9d5d-1a844faf4565"); }
		}
		
		public Regex Name
		{
			get { return new Regex(@"^[a-z]+://", RegexOptions.Compiled); }
		}

		public double Priority
		{
			get { return 0; }
		}
		public NodeId ParseFullName(string fullName)
		{
			if (!Uri.IsWellFormedUriString(fullName, UriKind.Absolute))
				return null;

			return UriNs.UriToNodeId(fullName); // 絶対URIだけ
		}

		#endregion
	}
}
