/*
 * Loads a shell node's icon at the requested size, delegating to ShellNode.GetIcon on the thread
 * that GetLoadThread provides.
 */
using System;
using O2Lib;
using O2Lib.Components;
using FrozenLib.Windows.Shell;
using FrozenLib.Threading;
using FrozenLib.Windows.Win32;
using O2Lib.Threading;

namespace O2Handler.Windows.Shell
{
	class ShellIconLoader : BitmapLoaderBase
	{
		private readonly ShellNode node;

		public ShellIconLoader(ShellNode node)
		{
			// A null node is rejected at construction, so LoadBitmap can use the node without
			// checking it.
			if (node == null) throw new ArgumentNullException("node");
			this.node = node;
		}

		protected override System.Windows.Media.Imaging.BitmapSource LoadBitmap(System.Windows.Size size)
		{
			return node.GetIcon(size);
		}

		protected override IAsyncThread GetLoadThread()
		{
			// ShellNode.GetIcon は STA を要求するので、とりあえず全部 STA に送る。
			return ComSTAThread.GetThread();
		}
	}
}
