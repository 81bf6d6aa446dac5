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

	public interface INodeFolder
	{
		INode[] Nodes { get; }

		/// <summary>
		/// Key is matched against the folder's cache, and getValue receives this folder.
		/// </summary>
		T GetCache<T>(object key, Func<INodeFolder, T> getValue);
	}
}
