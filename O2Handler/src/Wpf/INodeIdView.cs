using System;
using System.Windows;
using FrozenLib.Wpf;
using O2Lib;

namespace O2Handler.Wpf
{
	/// <summary>
	/// NodeId can change after creation, so holders should reread it when NodeIdChanged fires.
	/// </summary>
	public interface INodeIdView
	{
		/// <summary>
		/// IdViewを取得します。
		/// </summary>
		UIElement UI { get; }

		/// <summary>
		/// 表示しているNodeIdを取得します。
		/// </summary>
		NodeId NodeId { get; }

		/// <summary>
		/// NodeIdが変更されたときに発生するイベントです。
		/// </summary>
		event EventHandler NodeIdChanged;
	}
}
