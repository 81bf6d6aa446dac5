using FrozenLib.Collections;
using O2Lib.NodeSelectors;
using System;
using System.Web;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib
{
	/// <summary>
	/// Serializable, so renaming or reordering members can change stored values.
	/// </summary>
	[Serializable]
	public enum FolderLevels
	{
		Current,
		Light,
		Normal,
		Heavy,
		/// <summary>
		/// Listed last, so its numeric value is the highest.
		/// </summary>
		None,

		// Other names for the levels above (same value, same meaning).
		FulltextSearch = Light,		// offered for folders searched through with the current one
		UnderFolderMax1 = Light,	// the shallow levels: at most Light
		NameSearch = Normal,		// folders whose nodes are searched by name
		Base = Normal,				// plain folders (command-database and local folders)
		Folder = Normal,			// a content node with its own child list
		FromRoot = Heavy,			// folders entered but not searched from above
		Hidden = Heavy,				// hidden local folders
		Many = Heavy,				// a content root: many nodes, read on demand
		Link = Heavy,				// a command that must be bound: entered through its bind node
		NonFolder = None,			// not a folder
		Command = None,				// command-database nodes and local files
		File = None,				// local files
		NodeExists = None,			// a content node without children

		/// <summary>
		/// A level shown blank in the command list; above None, so never searched.
		/// </summary>
		Disable = None + 1,
	}

	/// <summary>
	/// Apply returns a finder, which lets callers wrap or replace this one.
	/// </summary>
	public interface IFinder
	{
		IEnumerable<FinderResult[]> Find(INode target, DateTime time, string keyword);

		IFinder Apply(Func<IFinder, IFinder> apply);
	}

	public interface IApplication
	{
		NodeResolver Resolver { get; }

		event EventHandler QueryStopWorks;
		event EventHandler Exit;
	}


	public interface INode
	{
		string Name { get; }
		NodeId Id { get; }
		FolderLevels FolderLevel { get; }

		/// <summary>
		/// The folder is requested for a point in time. The same time is passed to the lookups
		/// below.
		/// </summary>
		INodeFolder GetFolder(DateTime since);

		NodeId Parent { get; }
		event EventHandler DescendantChanged;

		bool GetProperty(string name, out object value);
		INodeMethod GetMethod(NodeResolver resolver, string name, INode[][] arguments);

		/// <summary>Masterの子ノードをバインドしてNodeを返す</summary>
		/// <returns>バインドされたノード</returns>
		INode Bind(NodeResolver resolver, INode[] arguments);
	}

	public interface INodeMethod
	{
		void Invoke();

		bool ShouldAsync { get; }

		NodeModifyModes ModifyModes { get; }

		event MessageEventHandler Error;

		event NodeModifiedEventHandler NodeModified;

		event EventHandler Finished;
	}

	public enum NodeMethodModes
	{
		SyncMethod,
		AsyncMethod,
		SyncActionFactory,
		AsyncActionFactory,

		MethodFactory,
		Link,

		// Other names (same value as the mode that runs the method the
		// way its body needs).
		Auto = SyncMethod,			// Exit, ShowConfigWindow: windows, on the main thread
		Default = SyncMethod,
		None = SyncMethod,			// command-database windows
		CanDo = SyncMethod,			// activating or closing a window
		Simple = SyncMethod,
		Normal = SyncMethod,		// toggling the command-line window
		Basic = SyncMethod,			// the clipboard needs the main (STA) thread
		RunCurrent = SyncMethod,	// runs on the calling thread (shell execute, file creation)
		Open = AsyncMethod,			// used only combined: Open | Delete, Open | Root
		Delete = AsyncActionFactory,// Open | Delete: an Action made now, run in the background
		Menu = MethodFactory,		// returns an INodeMethod
		FolderAndNodes = MethodFactory,
		Root = Link,				// Open | Root: returns a NodeId
		OpenCurrent = Link,			// returns the NodeId to open
	}

	/// <summary>
	/// Members are bit flags, so Create | Remove is a valid value.
	/// </summary>
	[Flags]
	public enum NodeModifyModes
	{
		/// <summary>
		/// Zero, meaning no flag is set.
		/// </summary>
		None,

		Create = 0x1,
		Remove = 0x2,
	}

	public enum LinkLevels
	{
		Pure,
		Normal,
		Heavy,

		// Other names for the values above (same value, same meaning). A link is followed when
		// its level is at most the level asked for.
		PureLink = Pure,
		Plain = Normal,				// the usual level of a command (the default in the command list)
		Base = Normal,
		Source = Normal,			// a command's link to its source, or a bind node
		Link = Normal,				// asked for when following ordinary links
		Flat = Heavy,				// a command whose target is not referred to for its properties
		High = Heavy,				// a command made from a heavy verb
		Content = Heavy,			// a file's link to its content
		Value = Heavy,
		Shortcut = Heavy,			// asked for after Link, to see whether a link remains
		None = Heavy,				// a URI's link to its content
	}

	public delegate void NodeModifiedEventHandler(object sender, NodeModifiedEventArgs e);

	public interface INodeSelector
	{
		IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword);
	}

	public interface INodeLookup
	{
		INode GetNodeById(NodeId id, DateTime time);
	}

	public interface ISubNodeLookup
	{
		INode GetSubNodeById(NodeId id, DateTime time);
	}

	public interface ISubNodeLookupByNameId
	{
		INode GetSubNodeByName(string name, DateTime time);
	}

	/// <summary>
	/// Marks a node whose lookup by the name in an id also finds a sub node by its name, so the
	/// folder need not be scanned.
	/// </summary>
	public interface ISubNodeLookupByName : ISubNodeLookupByNameId
	{
	}

	public interface INodeFolder
	{
		INode[] Nodes { get; }

		/// <summary>
		/// Key is matched against the folder's cache, and getValue receives this folder.
		/// </summary>
		T GetCache<T>(object key, Func<INodeFolder, T> getValue);
	}
}
