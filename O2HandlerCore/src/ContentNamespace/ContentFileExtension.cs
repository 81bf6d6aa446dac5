/*
 * A file extension module with no name pattern and a negative priority. It offers no command; its
 * link is a content NodeId built from the local root of the given file.
 */
using System;
using System.Text.RegularExpressions;
using FrozenLib.IO;
using O2Handler.LocalFileSystem;
using O2Lib;

namespace O2Handler.ContentNamespace
{
	[FileExtension]
	public class ContentFileExtension : IFileExtension
	{
		public Guid Id
		{
			get { return new Guid("482dd45c-ce6e-434e-8ced-1bd0cbf9551b"); }
		}

		public Regex Name
		{
			get { return null; }
		}

		public double Priority
		{
			get { return -1; }
		}

		public bool HasLink
		{
			get { return true; }
		}

		public NodeId GetLink(LocalPath filePath)
		{
			return ContentNs.BuildNodeId(LocalFileRoot.FromFilePath(filePath));
		}

		public CmdInfoPick GetCommand(LocalPath filePath)
		{
			return null;
		}
	}
}
