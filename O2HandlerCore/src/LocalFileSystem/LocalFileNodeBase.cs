/*
 * Base for nodes that stand for a local file or folder, or for no path at all when localPath is
 * null. Parent ids, child lists and property values all come from the path. Children are read from
 * disk, folders first and then files, and a cached listing stays valid while the folder's write
 * time is not later than its load time. Open and Bind run or bind the derived class's ExecuteInfo
 * through BindableLocalFileExecuteInfo.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using O2Lib;
using System.Diagnostics.CodeAnalysis;
using FrozenLib.Collections;
using FrozenLib.IO;
using O2Handler;

namespace O2Handler.LocalFileSystem
{
	public abstract class LocalFileNodeBase : NodeBase, INode
	{
		readonly NodeId id;
		readonly LocalPath localPath;
		readonly string name;

		protected abstract LocalFileExecuteInfo ExecuteInfo
		{
			get;
		}

		protected LocalFileNodeBase(NodeId id, LocalPath localPath)
		{
			if (id == null)
				throw new ArgumentNullException("id");

			this.id = id;
			this.localPath = localPath;

			// A node without a path gets an empty name.
			if (localPath == null)
				this.name = String.Empty;
			else
				this.name = localPath.Name;
		}

		#region INode メンバ
		public NodeId Id
		{
			get
			{
				return id;
			}
		}

		// NodeId を直接求められるので、 Parent で実装
		public NodeId Parent
		{
			get
			{
				if (localPath == null)
				{
					return LocalFileRoot.NamespaceId;
				}
				else
				{
					// Paths with no parent, such as drives, hang directly under the namespace
					// node.
					var parentPath = localPath.Parent;
					if (parentPath == null)
						return LocalFileRoot.NamespaceId;
					else
						return LocalFileRoot.FromFilePath(parentPath);
				}
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}
		#endregion

		#region NodeBase ユーザー向けInterface

		virtual public FolderLevels FolderLevel
		{
			get
			{
				if ((localPath != null) && localPath.IsDirectory)
				{
					// Directories are Hidden when they carry the hidden attribute or their name
					// starts with a dot, so ".git" is Hidden. Files and pathless nodes are
					// Command.
					if (localPath.Attributes.Has(FileAttributes.Hidden) || this.name.StartsWith("."))
						return FolderLevels.Hidden;
					else
						return FolderLevels.Base;
				}
				return FolderLevels.Command;
			}
		}

		#endregion NodeBase ユーザー向けInterface
		#region NodeBase 内部向け関数
		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			if (localPath != null)
			{
				// Child ids derive from the path's own id rather than from Id. Listing errors are
				// ignored, so unreadable entries are left out instead of ending the enumeration.
				var parentNodeId = LocalFileRoot.FromFilePath(localPath);

				foreach (var item in localPath.Directories.IgnoreErrors())
				{
					yield return new LocalFileNode(parentNodeId.CreateSubId(item.Name), item, LocalFileNodeKinds.Folder);
				}
				foreach (var item in localPath.Files.IgnoreErrors())
				{
					yield return new LocalFileNode(parentNodeId.CreateSubId(item.Name), item, LocalFileNodeKinds.File);
				}
			}
		}

		/// <summary>
		/// for GetSubNodesOverride の キャッシュ管理
		/// </summary>
		protected override bool FolderCacheIsAlive(INodeFolder folder, DateTime loaded)
		{
			try
			{
				// If reading the write time throws, for example for a missing path, the cached
				// listing is kept.
				return localPath.LastWriteTimeUtc <= loaded;
			}
			catch
			{
				return true;
			}
		}
		#endregion NodeBase 内部向け関数
		#region プロパティ
		[NodeProperty]
		public LocalPath FilePath
		{
			get
			{
				return localPath;
			}
		}

		[NodeProperty]
		protected NodeId GeneralizedNodeId
		{
			get
			{
				// Lower-casing gives one id for paths that differ only in case; no path, no id.
				if (localPath == null)
					return null;
				return LocalFileRoot.FromFilePath(localPath.Value.ToLower());
			}
		}

		[NodeProperty]
		protected string Value
		{
			get
			{
				return (string)FilePath;
			}
		}

		[NodeProperty]
		protected bool IsExists
		{
			get
			{
				return (localPath != null) && (localPath.IsExists);
			}
		}

		[NodeProperty]
		protected string NameSeparator
		{
			get
			{
				// Top-level entries report an empty separator and deeper ones a backslash.
				if (Parent == LocalFileRoot.NamespaceId) 
					return "";
				return @"\";
			}
		}

		[NodeProperty]
		protected string LocationFullName
		{
			get
			{
				// Only top-level entries report a location name.
				if (Parent == LocalFileRoot.NamespaceId)
					return Name;
				return null;
			}
		}

		[NodeProperty]
		protected DateTime LastModified
		{
			get
			{
				// Pathless nodes report MinValue, and others report the later of their creation
				// time and last write time, both UTC.
				if (localPath == null)
					return DateTime.MinValue;
				return FrozenLib.BasicUtility.Max(FilePath.CreationTimeUtc, FilePath.LastWriteTimeUtc);
			}
		}

		[NodeProperty]
		protected object Group
		{
			get
			{
				var lp = FilePath;
				if (lp == null)
					return null;
				// Groups all folders together and files by extension, so an Extension of ".txt"
				// gives "file.txt".
				if (lp.IsDirectory)
					return "folder";
				else
					return "file" + lp.Extension;
			}
		}

		#region INode

		/// <summary>
		/// DB 的に俺が必要だた
		/// </summary>
		[NodeProperty]
		virtual public LinkLevels LinkLevel
		{
			get
			{
				return LinkLevels.Value;
			}
		}
		#endregion INode

		#endregion

		#region LocalFileNode

		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void Open(NodeResolver resolver, INode[][] nodes)
		{
			// 完全Binding
			var target = new BindableLocalFileExecuteInfo(resolver, this.ExecuteInfo).Bind(nodes).ToProcessStartInfo();

			// An empty user name clears both credentials, so the process runs as the current user.
			// Otherwise UseShellExecute must be off for the credentials to take effect.
			if (target.UserName == String.Empty)
			{
				target.UserName = null;
				target.Password = null;
			}
			else
			{
				// UserName指定
				// ProcessStartInfo の仕様です
				target.UseShellExecute = false;
			}

			// Disposing the Process only frees its handle, and the started program keeps running.
			// The password is disposed only after the start.
			using (var process = new Process())
			{
				process.StartInfo = target;
				process.Start();
			}

			if (target.Password != null)
				target.Password.Dispose();
		}

		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void CreateSubNode(string inputText)
		{
			FilePath[inputText].CreateFile();
		}

		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void CreateSubFolder(string inputText)
		{
			FilePath[inputText].CreateDirectory();
		}
		#endregion LocalFileNode

		/// <summary>
		/// Binds the given arguments into the execute info and returns a new execute node holding
		/// the result.
		/// </summary>
		override public INode Bind(NodeResolver resolver, INode[] arguments)
		{
			var info = new BindableLocalFileExecuteInfo(resolver, this.ExecuteInfo);
			info = info.Bind(arguments);
			return new LocalFileExecuteNode(resolver, info.ToLocalFileExecuteInfo());
		}
	}
}
