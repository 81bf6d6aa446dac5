/*
 * Represents one startup shortcut and switches it between its own form and a redirect through
 * O2Handler. When switching to UseO2, the original shortcut is copied to the backup folder and
 * replaced by a shortcut to the handler that points at the backup. Switching back copies the
 * backup over the shortcut and deletes it.
 */
using System.Windows.Media;
using FrozenLib.IO;
using FrozenLib.Windows.Shell;

namespace O2StartupManager
{
	class StartupItem
	{
		readonly StartupManager owner;
		readonly string fileName;
		readonly string name;
		readonly ImageSource image;
		StartupItemMode mode;


		public StartupItem(StartupManager owner, string name, string fileName)
		{
			this.owner = owner;
			this.name = name;
			this.fileName = fileName;

			var vStartupFile = GetStartupFilePath();

			using (var vShortcut = ShellLink.LoadFrom(vStartupFile)) {

				if (owner.ExePath == vShortcut.ExpandedPath) {
					// The shortcut already targets the handler. A backup under the same file name
					// means this manager redirected it; without one the item is RunO2.
					if (GetBackupFilePath().IsFile) mode = StartupItemMode.UseO2;
					else mode = StartupItemMode.RunO2;
				} else {
					mode = StartupItemMode.Normal;
				}
			}

			this.image = ShellUtility.GetFileIcon(vStartupFile);
		}

		public ImageSource Image
		{
			get { return image; }
		}

		public StartupItemMode Mode
		{
			get { return mode; }
			set
			{
				if (mode == value) return;

				// RunO2 can be neither left nor entered.
				if (mode == StartupItemMode.RunO2 || value == StartupItemMode.RunO2) {
					throw new System.InvalidOperationException();
				}

				switch (value) {
					case StartupItemMode.Normal:
						SetNormalMode();
						break;

					case StartupItemMode.UseO2:
						SetUseO2HandlerMode();
						break;
				}

				// Mode is assigned only after the file steps return. If they throw, the mode stays
				// and no event is raised.
				mode = value;
				if (ModeChanged != null) ModeChanged(this, System.EventArgs.Empty);
			}
		}
		public event System.EventHandler ModeChanged;

		public override string ToString()
		{
			return name;
		}

		void SetNormalMode()
		{
			var vStartupFile = GetStartupFilePath();
			var vBackupFile = GetBackupFilePath();

			vBackupFile.CopyTo(vStartupFile);
			vBackupFile.Delete();
		}

		void SetUseO2HandlerMode()
		{
			owner.BackupPath.SetDirectoryExists();

			var vSrc = GetStartupFilePath();
			var vDst = GetBackupFilePath();

			vSrc.CopyTo(vDst);

			string vIconPath;
			int vIconIndex;
			using (var vShortcut = ShellLink.LoadFrom(vSrc)) {
				vIconPath = vShortcut.IconPath;
				vIconIndex = vShortcut.IconIndex;
				// An empty icon path falls back to the target, so the redirected shortcut keeps
				// the original's look.
				if (vIconPath == "") vIconPath = vShortcut.ExpandedPath;
			}

			using (var vShortcut = new ShellLink()) {
				vShortcut.Path = owner.ExePath;
				vShortcut.Arguments = GetLinkArg();
				vShortcut.IconPath = vIconPath;
				vShortcut.IconIndex = vIconIndex;
				vShortcut.SaveTo(vSrc);
			}
		}

		public LocalPath GetStartupFilePath()
		{
			return owner.StartupPath[fileName];
		}

		public LocalPath GetBackupFilePath()
		{
			return owner.BackupPath[fileName];
		}

		public string GetLinkArg()
		{
			// For backup path B this yields "-Invoke=Open:B" with the quotes included, keeping B
			// one argument even with spaces.
			return string.Format(@"""-Invoke=Open:{0}""", GetBackupFilePath());
		}
	}

	enum StartupItemMode
	{
		Normal,
		UseO2,
		RunO2,
	}
}
