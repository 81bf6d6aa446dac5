/*
 * Maps a node id below the local file root to a file path and back into a node. Only the File kind
 * is reported as a file folder level. The launch description is rebuilt from the file path on
 * every read.
 */
using System.IO;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.LocalFileSystem
{
	public class LocalFileNode : LocalFileNodeBase
	{
		private LocalFileNodeKinds kind;
		#region Constructor
		internal LocalFileNode(NodeId id, LocalPath filePath, LocalFileNodeKinds kind)
			: base(id, filePath)
		{
			this.kind = kind;
		}
		internal LocalFileNode(NodeId id)
			: this(id, LocalPath.TryParse(ToFilePath(id)), LocalFileNodeKinds.Unknown)
		{ }
		#endregion
		#region ToFilePath
		public static string ToFilePath(NodeId id)
		{
			// Starts at the first level below the namespace, and an id at or above it yields an
			// empty string.
			int index = LocalFileRoot.NamespaceId.Depth + 1;
			string current = string.Empty;
			for (; (current != null) && (index <= id.Depth);
				current = Path.Combine(current, id.GetDepthOf(index).Name), index++) ;
			return current;
		}
		#endregion

		public override O2Lib.FolderLevels FolderLevel
		{
			get
			{
				if(kind == LocalFileNodeKinds.File){
					return FolderLevels.File;
				}
				return base.FolderLevel;
			}
		}
		protected override LocalFileExecuteInfo ExecuteInfo
		{
			get
			{
				// Builds a fresh plain-path description on each access, so the default arguments
				// template applies.
				return LocalFileExecuteInfo.FromFilePath((string)this.FilePath);
			}
		}
	}
}
