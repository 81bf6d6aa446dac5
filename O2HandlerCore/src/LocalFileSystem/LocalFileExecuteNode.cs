/*
 * Presents a launch description as a file node. The node id comes from the description, and the
 * file path comes from expanding its FilePath template. When any template needs binding, the node
 * presents itself as a link to an input-binding node at source level; otherwise the base behaviour
 * stands. CommandLine shows the expanded file path followed by the expanded arguments.
 */
using FrozenLib;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.LocalFileSystem
{
	public class LocalFileExecuteNode : LocalFileNodeBase
	{
		private readonly NodeResolver resolver;
		private readonly LocalFileExecuteInfo info;
		private readonly bool isMustBind;
		internal LocalFileExecuteNode(NodeResolver resolver, LocalFileExecuteInfo info)
			: base(info.ToNodeId(), ToFilePath(resolver, info))
		{
			this.resolver = resolver;
			this.info = info;
			// Computed once here; the folder level, link target and link level all read this
			// cached value.
			this.isMustBind = info.IsMustBind();
		}
		private static LocalPath ToFilePath(NodeResolver resolver, LocalFileExecuteInfo info)
		{
			try
			{
				return LocalPath.TryParse(resolver.ExpandExpression(new BindableString(info.FilePath)));
			}
			catch
			{
				return null;
			}
		}

		protected override LocalFileExecuteInfo ExecuteInfo
		{
			get
			{
				return info;
			}
		}
		public override O2Lib.FolderLevels FolderLevel
		{
			get
			{
				if (this.isMustBind)
				{
					return FolderLevels.Link;
				}
				return base.FolderLevel;
			}
		}
		[NodeProperty]
		public NodeId LinkTarget
		{
			get
			{
				if (isMustBind)
				{
					return O2Lib.Namespaces.InputBindNs.ToBindNodeId(Id);
				}
				return null;
			}
		}
		[NodeProperty]
		public override LinkLevels LinkLevel
		{
			get
			{
				if (isMustBind)
				{
					return LinkLevels.Source;
				}
				return base.LinkLevel;
			}
		}
		[NodeProperty]
		public string CommandLine
		{
			get
			{
				BindableLocalFileExecuteInfo info = new BindableLocalFileExecuteInfo(this.resolver, this.info);
				string arguments = info.Arguments;
				// Returns null when the arguments expand to an empty string, so a bare path never
				// gets a trailing space.
				if (arguments.Length == 0)
				{
					return null;
				}
				// The file path goes through CommandLineBuilder.ToCommandLine, then a space and
				// the arguments are appended.
				return string.Format("{0} {1}", CommandLineBuilder.ToCommandLine(info.FilePath), arguments);
			}
		}
	}
}
