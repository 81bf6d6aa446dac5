/*
 * Handles .lnk files by loading the shortcut and turning its target, arguments, working directory
 * and show mode into a local-execute NodeId, used both as the link and as a command. Shortcuts
 * whose icon path equals a target path inside the Windows Installer folder are skipped, and both
 * methods return null for them.
 */
using FrozenLib.IO;
using FrozenLib.Windows.Shell;
using O2Lib;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace O2Handler.Windows.Shell
{
	[FileExtension]
	public class ShellLinkFileExtension : IFileExtension
	{
		public Guid Id => new Guid( "154249bf-3e55-48a0-ba5a-00240328e3ae" );
		public Regex Name => new Regex(  @"\.lnk$", RegexOptions.Compiled );
		public double Priority => 1f;

		public bool HasLink => false;

		public NodeId GetLink( LocalPath filePath )
		{
			using( var target = ShellLink.LoadFrom( filePath ) )
			{
				if( IsAdvertisableShortcut( target ) ) { return null; }

				return ToNodeId( target );
			}
		}

		public CmdInfoPick GetCommand( LocalPath filePath )
		{
			using( var target = ShellLink.LoadFrom( filePath ) )
			{
				if( IsAdvertisableShortcut( target ) ) { return null; }

				var info = new CmdInfo( null, ToNodeId( target ) );
				info.Description = target.Description;

				return new CmdInfoPick( info, "リンク先" );
			}
		}

		private bool IsAdvertisableShortcut( ShellLink link )
		{
			var installer = ShellUtility.GetFolderPath( CSIDL.CSIDL_WINDOWS )["Installer"];
			// Both sides are lowercased for a case-insensitive prefix test, and the trailing
			// backslash keeps a sibling folder such as InstallerX from matching.
			return link.IconPath == link.Path && link.Path.ToLower().StartsWith( installer.Value.ToLower() + @"\" );
		}

		private NodeId ToNodeId( ShellLink link )
		{
			var info = new LocalFileSystem.LocalFileExecuteInfo();
			{
				info.FilePath = EnvToArg( link.Path );
				info.Arguments = EnvToArg( link.Arguments );
				// A separating space is added only when there are existing arguments, so empty
				// arguments become just {1?}.
				if( 0 < info.Arguments.Length ) { info.Arguments += " "; }
				info.Arguments += "{1?}";
				info.WorkingDirectory = EnvToArg( link.WorkingDirectory );

				switch( link.ShowCmd )
				{
				case ShellLink.ShowCmds.SW_SHOWNORMAL: info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal; break;
				case ShellLink.ShowCmds.SW_SHOWMAXIMIZED: info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized; break;
				case ShellLink.ShowCmds.SW_SHOWMINNOACTIVE: info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized; break;
				}
			}

			return info.ToNodeId();
		}

		private string EnvToArg( string input )
		{
			// Escapes the whole string first, then rewrites each %NAME% into {$:Env/%NAME%}; the
			// method group resolves to the Match overload below.
			return regexEnv.Replace( BindableString.Escape( input ), EnvToArg );
		}

		private string EnvToArg( Match m )
		{
			return string.Format( "{{$:Env/%{0}%}}", BindableString.Unescape( m.Groups[1].Value ) );
		}
		static readonly Regex regexEnv = new Regex( "%([^%]*)%", RegexOptions.Compiled );
	}
}
