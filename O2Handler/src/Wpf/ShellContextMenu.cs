/*
 * Pops up the shell context menu for a set of nodes by resolving each to an item id list and
 * looking them up on a disposable shell desktop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FrozenLib.Windows.Shell;
using FrozenLib.Windows.Win32;
using O2Lib;
using O2Handler.Components;

namespace O2Handler.Wpf
{
	internal class ShellContextMenu
	{
		public static void Open(Window window, Point? leftTop, params INode[] nodes)
		{
			if (nodes.Length == 0)
				return;
			var resolver = UIThreadResources.GetCurrent().Resolver;
			var idLists = nodes.Select(i => NodeProperties_O2Handler.ItemIdList.Resolve(resolver, i)).ToArray();
			// One node without an item id list cancels the whole menu.
			if (idLists.Contains(null))
				return;
			// Without an explicit point, the current mouse position over the window is used,
			// converted to screen coordinates.
			var lt = leftTop ?? window.PointToScreen(Mouse.GetPosition(window));
			using (var desktop = new ShellDesktop())
			{
				var items = idLists.Select(i => desktop[i]).ToArray();
				ShellNode.PopupContextMenu(window, new Int32Point(lt), items);
			}
		}
	}
}
