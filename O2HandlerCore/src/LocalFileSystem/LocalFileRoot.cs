/*
 * Root of the LocalFile namespace. It converts file paths to node ids, turns ids back into file
 * nodes or execute nodes, and lists drives as its children.
 */
namespace O2Handler.LocalFileSystem
{
	using System;
	using System.Collections.Generic;
	using FrozenLib.Collections;
	using FrozenLib.IO;
	using O2Handler.Namespaces;
	using O2Lib;
	using O2Lib.Namespaces;

	public class LocalFileRoot : NsNodeBase
	{
		public const string Namespace = "LocalFile";
		public static NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
		readonly NodeResolver resolver;

		public LocalFileRoot(NodeResolver resolver)
			: base(Namespace)
		{
			if (resolver == null)
				throw new ArgumentNullException("resolver");

			this.resolver = resolver;
		}

		public static NodeId FromFilePath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			NodeId ret = NamespaceId;
			
			LocalPath lfPath = LocalPath.TryParse(path);

			// An unparseable path becomes a single sub id holding the raw text.
			if (lfPath == null)
			{
				// invalid local file path: use the path as it is.
				return ret.CreateSubId(path);
			}

			return FromFilePath(lfPath);
		}

		public static NodeId FromFilePath(LocalPath path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			NodeId ret = NamespaceId;

			// Each path fragment adds one id level, so fragments a and b give NamespaceId[a][b].
			foreach (var item in path.Fragments)
			{
				ret = ret[item];
			}

			return ret;
		}

		protected override INode GetNodeByIdImpl(NodeId id, DateTime time)
		{
			// Ids without a SubId name plain files or folders, and all others carry execute
			// information.
			if (id.SubId == null)
			{
				return new LocalFileNode(id);
			}
			var info = LocalFileExecuteInfo.FromNodeId(id);
			return new LocalFileExecuteNode(resolver, info);
		}

		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			// Windows ドライブを返す
			foreach (var item in LocalPath.Drives)
			{
				yield return new LocalFileNode(Id.CreateSubId(item.Value), item, LocalFileNodeKinds.Folder);
			}
		}
	}
}
