/*
 * Loads the shell icon of a file path at a requested size. The base loader runs the load on the
 * thread returned by GetLoadThread, which here is the shared COM STA thread used for shell calls.
 */
using System;
using System.Windows.Media.Imaging;
using O2Lib.Components;
using O2Lib.Threading;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Windows.Shell;

namespace O2Handler.Windows.Shell
{
	public class FileIconLoader : BitmapLoaderBase
	{
		private readonly string filePath;
		private readonly FileIconKinds kind;
		public FileIconLoader(string filePath, FileIconKinds kind)
		{
			// A null path is rejected here, so LoadBitmap never passes null to the shell.
			if (filePath == null)
				throw new ArgumentNullException("filePath");
			this.filePath = filePath;
			this.kind = kind;
		}

		protected override BitmapSource LoadBitmap(System.Windows.Size size)
		{
			return ShellUtility.GetFileIcon(filePath, kind, size);
		}

		protected override FrozenLib.Threading.IAsyncThread GetLoadThread()
		{
			return ComSTAThread.GetThread();
		}
	}
}
