/*
 * Declares the contracts for node UI pieces and for the loaders that produce them. A generic
 * loader is queried with an owner thread, an argument, a callback and a work level, and it returns
 * a cancel handle. Three loader interfaces fix its argument and result types for the line, preview
 * and folder-preview UIs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FrozenLib;
using FrozenLib.Model.UIModel;
using FrozenLib.Threading;
using FrozenLib.Wpf;
using O2Lib;
using O2Lib.Components;
using O2Handler.Wpf.Common;
using O2Handler.Wpf.PreviewUIs;
using FinderResultList = FrozenLib.Model.UIModel.IListUI<O2Lib.FinderResult>;

namespace O2Handler
{
	public interface IUILoader<TArg,TValue>
	{
		ICancelable Query(IMainThread owner, TArg arg, QueryValueCallback<TValue> callback,
			WorkLevel level);
	}

	public interface IFolderPreviewUI
	{
		void SetTarget(INode target, IListUI<FinderResult> results);
		void Clear();
		double SetBaseLocation(System.Windows.Point location);
	}

	public interface INodePreviewUI
	{
		bool IsExists { get; }
		event EventHandler IsExistsChanged;
		double InactiveWidth { get; }
		void SetFocusedLevel(double value);
		void SetOpacity(double value);
	}
	public interface INodeLineUI
	{
		void SetSelected(bool value);
		UIElement Element { get; }
	}

	/// <summary>
	/// The loaders that the node properties NodeLineUILoader, NodePreviewUILoader and
	/// FolderPreviewUILoader hold.
	/// </summary>
	public interface INodeLineUILoader : IUILoader<EmptyType, INodeLineUI>
	{
	}

	/// <summary>
	/// Of the three loaders, only the preview loader takes a size argument; the other two take
	/// EmptyType.
	/// </summary>
	public interface INodePreviewUILoader : IUILoader<NodePreviewUISize, INodePreviewUI>
	{
	}

	public interface IFolderPreviewUILoader : IUILoader<EmptyType, IFolderPreviewUI>
	{
	}
}
