/*
 * Loads shell thumbnails for a ShellNode at the requested size. BitmapLoaderBase runs LoadBitmap
 * on the thread returned by GetLoadThread, here the COM STA thread.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using FrozenLib.Threading;
using FrozenLib.Windows.Shell;
using O2Lib;
using O2Lib.Components;
using O2Lib.Threading;

namespace O2Handler.Windows.Shell
{
	public class ShellThumbnailLoader : BitmapLoaderBase
	{
		private readonly ShellNode node;

		public ShellThumbnailLoader(ShellNode node)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			this.node = node;
		}

		protected override BitmapSource LoadBitmap(Size size)
		{
			return node.GetThumbnail(size);
		}

		protected override IAsyncThread GetLoadThread()
		{
			return ComSTAThread.GetThread();
		}
	}
}
