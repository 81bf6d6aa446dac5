/*
 * Holds a serializable description of how to launch a file: path, arguments, verb, credentials,
 * working directory, shell use and window style. The text fields are BindableString templates.
 * FromNodeId and ToNodeId map a description to a node id and back. A plain path uses the ordinary
 * file id, and anything else is serialized into a sub id.
 */
using System;
using System.Diagnostics;
using System.Security;
using FrozenLib;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.LocalFileSystem
{
	public class LocalFileExecuteInfo : ValueClass<LocalFileExecuteInfo>
	{
		public string FilePath = "";
		/// <summary>
		/// Unlike the other text fields, Arguments starts with a non-empty template by default.
		/// </summary>
		public string Arguments = "{1?}";
		public string Verb = string.Empty;
		public string UserName = string.Empty;
		public string Password = string.Empty;
		public string WorkingDirectory = string.Empty;
		public bool UseShellExecute = true;
		public ProcessWindowStyle WindowStyle;

		public static LocalFileExecuteInfo FromNodeId(NodeId id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			// An id with no sub id names a file directly; otherwise the name of its first sub id
			// holds a serialized description.
			if (id.SubId == null)
			{
				return LocalFileExecuteInfo.FromFilePath(LocalFileNode.ToFilePath(id));
			}
			// Reads back the string that ToNodeId stores as the sub id name.
			return IOUtility.LoadFromString<LocalFileExecuteInfo>(id.SubId[0].Name);
		}
		public static LocalFileExecuteInfo FromFilePath(string filePath)
		{
			return new LocalFileExecuteInfo()
			{
				FilePath = BindableString.Escape(filePath),
			};
		}
		public static LocalFileExecuteInfo FromBindableStrings(string filePath, string arguments)
		{
			return new LocalFileExecuteInfo()
			{
				FilePath = filePath,
				Arguments = arguments,
			};
		}
		public NodeId ToNodeId()
		{
			// The plain file id is used only when this compares equal to what FromFilePath builds
			// from FilePath; any other setting forces the serialized form.
			if (this.Equals(FromFilePath(FilePath)))
			{
				return LocalFileRoot.FromFilePath(FilePath);
			}
			return LocalFileRoot.NamespaceId.CreateSubId(null, new NodeId(null, IOUtility.SaveToString<LocalFileExecuteInfo>(this)));
		}
		/// <summary>
		/// A parse error in any template counts as not needing binding.
		/// </summary>
		public bool IsMustBind()
		{
			try
			{
				// Stops at the first template that needs binding, so later fields are not parsed.
				return new BindableString(FilePath).MustBind
					|| new BindableString(Arguments).MustBind
					|| new BindableString(Verb).MustBind
					|| new BindableString(UserName).MustBind
					|| new BindableString(Password).MustBind
					|| new BindableString(WorkingDirectory).MustBind;
			}
			catch
			{
				return false;
			}
		}
	}
}
