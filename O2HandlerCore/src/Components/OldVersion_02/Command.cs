/*
 * Reads command entries from an XML file, one for each child of the root's Command element, with
 * keyword, path, arguments and comment taken from attributes. An entry can then become a NodeId
 * for executing a local file, with a trailing argument placeholder.
 */
using System.Collections.Generic;
using System.Xml;
using FrozenLib;
using O2Handler.LocalFileSystem;
using O2Lib;

namespace O2Handler.Components.OldVersion_02
{
	public class Command : ValueClass<Command>
	{
		public string Keyword = string.Empty;
		public string FilePath = string.Empty;
		public string Arguments = string.Empty;
		public string Comment = string.Empty;

		public static Command[] Load(string fileName)
		{
			XmlDocument xml = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			xml.XmlResolver = null;
			xml.Load(fileName);
			return Command.Load(xml);
		}

		public static Command[] Load(XmlDocument xml)
		{
			List<Command> list = new List<Command>();

			XmlNode cmds = xml.DocumentElement["Command"];
			foreach (XmlNode cmd in cmds.ChildNodes)
			{
				Command c = new Command();
				// All four attributes must be present on every child node; a missing one yields
				// null here, and reading Value then throws.
				c.Keyword = cmd.Attributes["keyword"].Value;
				c.FilePath = cmd.Attributes["path"].Value;
				c.Arguments = cmd.Attributes["args"].Value;
				c.Comment = cmd.Attributes["comment"].Value;
				list.Add(c);
			}

			return list.ToArray();
		}

		public NodeId ToLinkTarget()
		{
			var info = new LocalFileExecuteInfo();

			info.FilePath = BindableString.Escape(this.FilePath);
			info.Arguments = BindableString.Escape(this.Arguments);
			// A space separates any escaped arguments from the placeholder; empty arguments leave
			// just {1?}.
			if (this.Arguments.Length != 0) info.Arguments += " ";
			info.Arguments += "{1?}";

			return info.ToNodeId();
		}
	}
}
