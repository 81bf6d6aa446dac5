/*
 * Supplies delete and paste actions for nodes in the ShellNamespace and LocalFile namespaces,
 * keyed on the node's FilePath property. Each method decides up front whether it applies and
 * returns null if not; otherwise it returns a deferred action that does the file work only when
 * invoked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using O2Lib;
using O2Lib.UI;
using O2Handler.ShellNamespace;
using O2Handler.Windows.Shell;
using O2Handler.LocalFileSystem;
using O2Handler.Components.DataObjects;
using FrozenLib.Windows.Shell;
using FrozenLib.IO;

namespace O2Handler.Components.NodeExtensions
{
	[NodeExtensionNamespace("ShellNamespace")]
	[NodeExtensionNamespace("LocalFile")]
	[NodeMethodExtension]
	[NodePropertyExtension]
	public class ShellFileExtension : NodeExtensionBase, INodeMethodExtension, INodePropertyExtension, IFromIdModule
	{
		public Guid Id
		{
			get { return new Guid("73dd904e-ab4b-4f05-98f8-7cd8d48cc345"); }
		}

		[ExtendedNodeMethod(NodeMethodModes.Open | NodeMethodModes.Delete)]
		public Action Delete(INode node)
		{
			var path = GetFilePath(node);
			if (path == null)
				return null;
			return () =>
			{
				ShellUtility.Remove(path);
			};
		}

		[ExtendedNodeMethod(NodeMethodModes.Open | NodeMethodModes.Delete)]
		public Action Paste(INode node)
		{
			var path = GetFilePath(node);
			if (path == null)
				return null;
			// Pasting needs a directory target, and the clipboard is read now, so the choice
			// between copying files and saving commands is fixed before the action runs.
			if (path.IsDirectory == false)
				return null;
			var data = Clipboard.GetDataObject();
			if (data == null)
				return null;
			var files = new DataObjectHelper(data).GetFiles();
			if (files != null)
			{
				return () =>
				{
					ShellUtilityEx.CopyFiles(files, path);
				};
			}
			// Used only when the clipboard holds no file list; each command is saved into the
			// directory under its name plus ".o2cmd".
			var cmdInfos = (CmdInfo[])data.GetData(O2DataFromats.CmdInfoArray);
			if (cmdInfos != null)
			{
				return () =>
				{
					foreach (var info in cmdInfos)
						IOUtility.SaveTo(info, path[info.Name + ".o2cmd"]);
				};
			}
			return null;
		}

		static LocalPath GetFilePath(INode node)
		{
			return NodeProperties.FilePath.GetValue(node);
		}
	}
}
