/*
 * Handles files whose names end in .exe. It never offers a link. Its command is built from the
 * file's version resource: the file description goes in as the first CmdInfo value, and the
 * version comments become the description, under a fixed category label.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.Components
{
	[FileExtension]
	public class ExeFileExtension : IFileExtension
	{
		public Guid Id
		{
			get { return new Guid("f359c983-25f4-4e71-a5e3-2e1d01763846"); }
		}

		public Regex Name
		{
			// The pattern is case-sensitive, so a name ending in upper-case .EXE does not match
			// it.
			get { return new Regex(@"\.exe$", RegexOptions.Compiled); }
		}

		public double Priority
		{
			get { return 1; }
		}

		public bool HasLink
		{
			get { return false; }
		}

		public NodeId GetLink(LocalPath filePath)
		{
			return null;
		}

		public CmdInfoPick GetCommand(LocalPath filePath)
		{
			var info = FileVersionInfo.GetVersionInfo((string)filePath);

			var description = info.FileDescription;
			// A description that is empty or only whitespace is passed on as null instead of blank
			// text.
			if (description != null && Regex.IsMatch(description, @"^\s*$")) description = null;

			var cmd =new CmdInfo(description, null);
			cmd.Description = info.Comments;

			return new CmdInfoPick(cmd, "アプリケーション");
		}
	}
}
