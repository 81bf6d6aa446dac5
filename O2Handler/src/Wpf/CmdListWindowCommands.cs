/*
 * Static routed UI commands for the command list window. In each label, the underscore marks the
 * character after it as the access key. The second argument is the command's name.
 */
using System.Windows.Input;
using FrozenLib.Wpf;

namespace O2Handler.Wpf
{
	public class CmdListWindowCommands : CommandsBase<CmdListWindowCommands>
	{
		public static RoutedUICommand AddFolder         = Create("フォルダの追加(_D)...",   "AddFolder");
		public static RoutedUICommand AddCommand        = Create("コマンドの追加(_A)...",   "AddCommand");
		public static RoutedUICommand StartupManager    = Create("スタートアップの管理(_S)...",    "StartupManager");
		public static RoutedUICommand Config            = Create("設定(_C)...",            "Config");
		public static RoutedUICommand About             = Create("バージョン情報(_A)...",           "About");

		public static RoutedUICommand Import_O2CmdDB02Xml        = Create("O2Handler 0.2 XML",       "Import_O2CmdDB02Xml");
	}
}
