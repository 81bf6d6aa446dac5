/*
 * Handles files ending in .url. It loads the file as INI, takes the URL value of its
 * InternetShortcut section, and converts that URI into a NodeId that serves both as the link and
 * as the command target.
 */
using System;
using System.Text.RegularExpressions;
using FrozenLib.IO;
using O2Lib;
using O2Handler.Namespaces;

namespace O2Handler.Components
{
	[FileExtension]
	public class UrlFileExtension : IFileExtension
	{
		public Guid Id
		{
			get { return new Guid("ed19a486-1369-43ed-ad56-f607c65eede5"); }
		}

		public Regex Name
		{
			get { return new Regex(@"\.url$", RegexOptions.Compiled); }
		}

		public double Priority
		{
			get { return 1; }
		}

		public bool HasLink
		{
			get { return true; }
		}

		public NodeId GetLink(LocalPath filePath)
		{
			var iniFile = IniFile.Load((string)filePath);
			// The Uri constructor throws if the stored value is not a valid absolute URI.
			var url = new Uri(iniFile["InternetShortcut"]["URL"].Value);
			return UriNs.UriToNodeId(url);
		}

		public CmdInfoPick GetCommand(LocalPath filePath)
		{
			var cmd = new CmdInfo(null, this.GetLink(filePath));
			return new CmdInfoPick(cmd, "URL");
		}
	}
}
