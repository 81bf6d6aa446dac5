/*
 * Defines built-in node commands under the application's root node: opening a folder in Explorer
 * and forcing a garbage collection. OpenFolder opens nothing itself; it picks a target node and
 * returns that node's Open method for the caller to run. It tries an Explorer command, then a URI
 * node, then the command list, and returns null when none applies.
 */
using System;
using O2Handler.CommandDatabase;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;

namespace O2Handler.Components
{
	public class BuildinMethods
	{
		public const string NodeName = "BuildinMethods";
		public static readonly NodeId NodeId = ApplicationNode.RootNodeId.CreateSubId(NodeName);

		// フォルダを開く
		public const string CmdName_OpenFolder = "OpenFolder";
		public static readonly NodeId CmdId_OpenFolder = NodeId.CreateSubId(CmdName_OpenFolder);

		private const string explorer = "{$:Env/windir}\\explorer.exe";

		[NodeMethod(NodeMethodModes.FolderAndNodes, CmdName_OpenFolder)]
		public INodeMethod OpenFolder(NodeResolver resolver, INode folder, INode[] nodes)
		{
			var methodName = NodeMethods.Open.Name;

			// With exactly one selected node that has an item-id-list display string, Explorer
			// runs with /e,/select, so it opens the parent folder with that item selected.
			if (nodes.Length == 1)
			{
				var display = NodeProperties_O2Handler.ItemIdListDisplay.Resolve(resolver, nodes[0]);
				if (display != null)
				{
					var info = new LocalFileExecuteInfo();
					info.FilePath  = explorer;
					info.Arguments = BindableString.Escape(string.Format("/e,/select, {0}", display));

					var selectNode = resolver.GetNodeById(info.ToNodeId());
					return selectNode.GetMethod(resolver, methodName, new INode[][] { nodes });
				}
			}

			// The file path is tried first, then the URI.
			var openNode = resolver.GetNodeById(ToOpenNodeId(resolver, folder));
			if (openNode != null)
			{
				return openNode.GetMethod(resolver, methodName, new INode[0][]);
			}

			// A command folder has neither a path nor a URI, so it is shown in the command list,
			// passed as the only argument.
			if (folder is CmdFolder)
			{
				var listNode = resolver.GetNodeById(CmdDBLogic.CmdId_ShowCmdList);
				return listNode.GetMethod(resolver, methodName, new INode[][] { new INode[] { folder } });
			}

			return null;
		}

		private NodeId ToOpenNodeId(NodeResolver resolver, INode folder)
		{
			var filePath = (string)NodeProperties.FilePath.Resolve(resolver, folder);
			if (filePath != null)
			{
				var arguments = BindableString.Escape(string.Format("/e,{0}", filePath));
				return LocalFileExecuteInfo.FromBindableStrings(explorer, arguments).ToNodeId();
			}

			var uri = NodeProperties.Uri.Resolve(resolver, folder);
			if (uri != null)
			{
				return UriNs.UriToNodeId(uri);
			}

			return null;
		}

		// ガベージコレクション
		public const string CmdName_RunGC = "RunGC";
		public static readonly NodeId CmdId_RunGC = NodeId.CreateSubId(CmdName_RunGC);

		[NodeMethod(NodeMethodModes.Simple, CmdName_RunGC)]
		public void RunGC()
		{
			// Collects every generation, from 0 up to GC.MaxGeneration.
			GC.Collect(GC.MaxGeneration);
		}
	}
}
