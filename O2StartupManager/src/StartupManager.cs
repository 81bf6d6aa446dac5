/*
 * Pairs one startup folder with a backup folder and the O2Handler path. It loads one item for each
 * shortcut found there. Items look up their files through these paths by file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.IO;
using FrozenLib.Windows.Shell;

namespace O2StartupManager
{
	class StartupManager
	{
		public readonly LocalPath StartupPath;
		public readonly LocalPath BackupPath;
		public readonly LocalPath ExePath;

		public static StartupManager CreateAsUser()
		{
			var vStartup = LocalPath.FromSpecialFolder(Environment.SpecialFolder.Startup);
			// User backups go under the user directory, and all-users backups go under the
			// application directory.
			var vBackup = LocalPath.UserDirectory["startup"];
			var vExe = LocalPath.ApplicationDirectory["O2Handler.exe"];
			return new StartupManager(vStartup, vBackup, vExe, "");
		}

		public static StartupManager CreateAsCommon()
		{
			var vStartup = LocalPath.Parse(ShellUtility.GetFolderPath(CSIDL.COMMON_STARTUP));
			var vBackup = LocalPath.ApplicationDirectory["common"]["startup"];
			var vExe = LocalPath.ApplicationDirectory["O2Handler.exe"];
			return new StartupManager(vStartup, vBackup, vExe, "[AllUsers] ");
		}

		/// <summary>
		/// This is filled once in the constructor. Shortcuts added to the folder later are not
		/// picked up.
		/// </summary>
		readonly List<StartupItem> items = new List<StartupItem>();

		public StartupManager(LocalPath startupPath, LocalPath backupPath, LocalPath exePath, string namePrefix)
		{
			StartupPath = startupPath;
			BackupPath = backupPath;
			ExePath = exePath;

			// The match ignores case, so ".LNK" files are included.
			var vShortcutFiles = startupPath.Files.Where(i => string.Equals(i.Extension, ".lnk", StringComparison.OrdinalIgnoreCase));

			foreach (var f in vShortcutFiles) {
				try {
					// For Foo.lnk in the common folder, the display name is "[AllUsers] Foo". The
					// full file name is kept to index both folders.
					items.Add(new StartupItem(this, namePrefix + f.NameWithoutExtension, f.Name));
				} catch {
					// 読めなかったり、何かすごい高機能なショートカットだったり。
				}
			}
		}

		public IEnumerable<StartupItem> Items
		{
			get { return items; }
		}
	}
}
