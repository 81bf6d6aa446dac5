/*
 * Starts the application and wires its parts together. OnInit loads the config, command database,
 * key histories and recents files, builds the root namespace that every later component resolves
 * nodes through, and creates the command-line logic, its window and four delayed-event
 * dispatchers. Edits to the command database, recents and histories raise their dispatchers, whose
 * handlers write the data to disk. While running, that write is queued on the background thread;
 * once OnQueryStopWorks has set isQueryStopWorks, it runs in place. OnInvokeCommand turns each
 * command-line invocation into target, keyword, invoke and close actions on the shared
 * CmdLineUILogic. Defining LOG here keeps the Conditional Logging calls compiled in.
 */
#define LOG

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Reflection;
using O2Lib;
using O2Lib.Components;
using O2Lib.Threading;
using O2Handler.Wpf;
using O2Handler.Components;
using O2Handler.Components.KeyCommands;
using O2Handler.CommandDatabase;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.IO;
using FrozenLib.Windows.Win32;
using FrozenLib.Wpf;
using FrozenLib.Framework.AppServer;
using FrozenLib.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace O2Handler
{
	public class Program : AppServerProgramBase
	{
		public const string CmdName_Exit = "Exit";
		public const string CmdName_ShowConfigWindow = "ShowConfigWindow";

		/// <summary>
		/// Each id is a sub-id of the root node built from the constant name, matching the "Exit"
		/// and "ShowConfigWindow" names given to the NodeMethod attributes below.
		/// </summary>
		public static readonly NodeId CmdId_Exit = ApplicationNode.RootNodeId.CreateSubId( CmdName_Exit );
		public static readonly NodeId CmdId_ShowConfigWindow = ApplicationNode.RootNodeId.CreateSubId( CmdName_ShowConfigWindow );

		#region Main Flow

		/// <summary>
		/// WPF windows and the COM work started in OnInit need the main thread to be
		/// single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main( string[] args )
		{
			new Program().Run( args );
			Logging( "O2EndMain" );
		}

		protected override AppServer CreateAppServer()
		{
			return new AppServer_Wpf();
		}

		protected override void OnInit()
		{
			// FailCriticalErrors makes Windows return an error to the caller instead of showing
			// its own critical-error dialog, for example when a file access hits an empty drive.
			Win32Api.SetErrorMode( Win32Api.SEM.FailCriticalErrors );
			Logging( "Init..." );
			ComSTAThread.Start();

			Logging( "Loading Config..." );
			// The results for the other three files are kept in cmdExists, histExists and
			// recentsExists. If a file could not be read, the default data is written back at the
			// end of OnInit.
			LoadConfigFile( AppConfig.ConfigFilePath, out config );
			config.ApplyOldConfig();
			Logging( "Loading CmdDB..." );
			bool cmdExists = LoadConfigFile( CmdDBXml.DefaultFilePath, out CmdDBXml cmd );
			Logging( "Loading Histories..." );
			bool histExists = LoadConfigFile( KeyHistoriesXml.DefaultFilePath, out KeyHistoriesXml hist );
			Logging( "Loading Recents..." );
			bool recentsExists = LoadConfigFile( RecentsXml.DefaultFilePath, out RecentsXml recents );

			ExtensionModuleAssemblies.Set( new Assembly[]
			{
				Assembly.GetAssembly( typeof( INode ) ),
				Assembly.GetAssembly( typeof( AsmKeyOfCore ) ),
				Assembly.GetExecutingAssembly(),
			} );

			NodeProperties.Register( typeof( NodeProperties_O2Handler ) );
			NodeProperties.Register( typeof( NodeProperties_O2Lib_Wpf ) );
			NodeMethods.Register( typeof( NodeMethods_O2HandlerCore ) );

			

			Logging( "Create RootNsLookup..." );
			// The root lookup must exist before anything below, because nearly every component
			// takes its Resolver.
			root = new RootNsLookup( BGThread );
			root.AddNamespace( new ApplicationNode( this ) );

			var resolver = root.Resolver;

			Logging( "Create DataObjectImporter..." );
			dataObjectImporter = new DataObjectImporters( resolver );
			Logging( "Create DataObjectExporter..." );
			dataObjectExporter = new DataObjectExporters( resolver );
			
			Logging( "Create Components..." );
			this.recents = new RecentsNs( resolver, recents );
			this.histories = new KeyHistories( hist );
			
			// The user key commands come from the config. The system layer starts empty and is
			// filled by ApplyConfig. The user layer is added to the layered set before the system
			// layer.
			this.keyCommands = new KeyCommandsDB( config.KeyCommands );
			this.keyCommandsSystem = new KeyCommandsDB();
			var layeredKeyCommands = new LayeredKeyCommands();
			layeredKeyCommands.Items.Add( this.keyCommands );
			layeredKeyCommands.Items.Add( this.keyCommandsSystem );

			this.keyCommands.CommandsXml = config.KeyCommands;

			cmdDB = new CmdDB( cmd );
			cmdDBLogic = new CmdDBLogic( this, cmdDB.Root );

			iconLoader = new NodeIconLoader( resolver );
			thumbnailLoader = new NodeThumbnailLoader( resolver );
			UIThreadResources.Allocate( this, this.BGThread );

			buildinMethods = new BuildinMethods();
			fullNameParsers = new FullNameParserModules();

			root.AddNamespace( cmdDB );
			root.AddNamespace( this.recents );

			// Application returns root, so this lookup needs the cmdDB-free root built above. If
			// the configured default target does not resolve, an EmptyNode is used so target is
			// never left null.
			target = Application.Resolver.GetNodeById( config.CmdLineLogic.DefaultTargetID.ToNodeId() );
			if( target == null ) target = EmptyNode.GetInstance();
			// The finder starts with no source. ApplyConfig assigns its concatenated source, so it
			// must run before the finder is used.
			finder = new FinderRef();
			
			logic = new CmdLineUILogic( resolver, layeredKeyCommands )
			{
				UITabs = new BindOpCmdLineTabs( resolver, finder, target )
			};
			logic.UITabs.ActivateNewTab();
			logic.CmdRecorder = new CmdRecorders( histories, this.recents );

			Logging( "Create CmdLineWindow..." );
			cmdLineWindow = new CmdLineWindow( this, logic, config.CmdLineWindow );
			cmdLineWindow.Activated += new EventHandler( cmdLineWindow_Activated );
			cmdLineWindow.Deactivated += new EventHandler( cmdLineWindow_Deactivated );

			Logging( "Ready SaveHandler..." );
			// The GC dispatcher is raised when the window deactivates and cancelled when it
			// activates. Each of the other three dispatchers is raised by a change event of the
			// data it saves.
			gcCollect = new DelayEventDispatcher( this.server.MainThread );
			gcCollect.Raised += new EventHandler( gcCollect_Raised );
			cmdDBSave = new DelayEventDispatcher( this.server.MainThread );
			cmdDBSave.Raised += new EventHandler( cmdDbSave_Raised );
			cmdDB.DescendantChanged += new EventHandler( cmdDB_DescendantChanged );
			recentsSave = new DelayEventDispatcher( this.server.MainThread );
			recentsSave.Raised += new EventHandler( recentsSave_Raised );
			this.recents.DescendantChanged += new EventHandler( recents_DescendantChanged );
			historiesSave = new DelayEventDispatcher( this.server.MainThread );
			historiesSave.Raised += new EventHandler( historiesSave_Raised );
			this.histories.Modified += new EventHandler( histories_Modified );

			Logging( "Initialize Finished" );

			// ApplyConfig has to wait until the dispatchers, icon loader, recents, logic and
			// window all exist, because it sets properties on every one of them.
			ApplyConfig();

			// A file that was missing or failed to load is saved straight away, so the defaults
			// now in memory reach disk.
			if( !cmdExists ) this.cmdDBSave.Raise();
			if( !recentsExists ) this.recentsSave.Raise();
			if( !histExists ) this.historiesSave.Raise();
		}



		protected override void OnInvokeCommand( InvokeCommandEvnetArgs e )
		{
			// On a parse error, only the error dialog is shown and none of the arguments is
			// applied.
			AppArgs a = new AppArgs();
			try
			{
				CommandLineParser.Parse( a, e.Arguments );
			}
			catch( Exception ex )
			{
				ShowErrorMessage( ex.Message );
				return;
			}

			if( a.Target != null ) ApplyAppArg_Target( a.Target );
			if( a.Keyword != null ) logic.SetKeyword( a.Keyword, new Caret( 0 ) );
			// The window is shown when a target is given, or when there is no Invoke option. For
			// example, an invocation with only Invoke=m:x runs the method without showing the
			// window, while an empty argument list just brings the window up.
			if ( a.Target != null || a.Invoke == null ) ShowCmdLineWindow();
			if( a.Invoke != null ) ApplyAppArg_Invoke( a.Invoke );
			if( a.CloseNow )
			{
				// If the command line is still running, shutdown waits for a RunningChanged or
				// LimitedChanged event that finds it stopped or limited.
				if ( logic.Running )
				{
					EventHandler eh = delegate { if ( !logic.Running || logic.Limited ) Shutdown(); };
					logic.RunningChanged += eh;
					logic.LimitedChanged += eh;
				}
				else
					Shutdown();
			}
		}

		protected override void OnQueryStopWorks()
		{
			Logging( "QueryStopWorks..." );

			if ( this.notifyIconControls != null )
				this.notifyIconControls.NotifyIconVisible = false;
			// The flag is set before the flushes below. Any save those flushes trigger then goes
			// through OnSaveRaised and is written at once instead of being queued to the
			// background thread.
			this.isQueryStopWorks = true;
			this.root.RaiseQueryStopWorksEvent();

			// Each dispatcher is flushed before it is disposed, so a pending delayed save is
			// carried out rather than dropped. The config is written last.
			this.cmdDBSave.Flush();
			this.cmdDBSave.Dispose();
			this.recentsSave.Flush();
			this.recentsSave.Dispose();
			this.historiesSave.Flush();
			this.historiesSave.Dispose();
			this.SaveConfig();
		}

		protected override void OnExit()
		{
			Logging( "Exit..." );
			root.RaiseExitEvent();
			this.cmdLineWindow.CloseSurely();
			UIThreadResources.Free();
			ComSTAThread.Shutdown();
			Logging( "EndExit..." );
		}

		private void cmdLineWindow_Activated( object sender, EventArgs e )
		{
			gcCollect.Cancel();
		}

		private void cmdLineWindow_Deactivated( object sender, EventArgs e )
		{
			gcCollect.Raise();
		}

		/// <summary>
		/// Activate follows Show so the window also takes focus when it was already visible.
		/// </summary>
		public void ShowCmdLineWindow()
		{
			this.cmdLineWindow.Show();
			this.cmdLineWindow.Activate();
		}

		public void ShowCmdListWindow()
		{
			CmdListWindow window = new CmdListWindow( this, cmdDB.Root );
			window.Show();
		}
		#endregion

		#region Fields

		private CmdLineWindow cmdLineWindow;
		private ConfigWindow configWindow;
		private AboutDialog aboutDialog;
		private AppConfig config;
		private NotifyIconControls notifyIconControls;
		private RootNsLookup root;
		private DataObjectImporters dataObjectImporter;
		private DataObjectExporters dataObjectExporter;
		private KeyCommandsDB keyCommands;
		private KeyCommandsDB keyCommandsSystem;
		private RecentsNs recents;
		private KeyHistories histories;
		private CmdDB cmdDB;
		private CmdDBLogic cmdDBLogic;
		private BuildinMethods buildinMethods;
		private FullNameParserModules fullNameParsers;
		private NodeIconLoader iconLoader;
		private NodeThumbnailLoader thumbnailLoader;
		private INode target;
		private FinderRef finder;
		private CmdLineUILogic logic;

		private DelayEventDispatcher gcCollect;
		private DelayEventDispatcher cmdDBSave;
		private DelayEventDispatcher recentsSave;
		private DelayEventDispatcher historiesSave;
		private bool isQueryStopWorks;

		#endregion

		#region Public Props By Node Property

		/// <summary>
		/// The NodeProperty attribute with IsSubNode publishes the property as a child node of this
		/// application node.
		/// </summary>
		[NodeProperty( "CmdLineWindow", IsSubNode = true )]
		protected CmdLineWindow Node_CmdLineWindow
		{
			get { return cmdLineWindow; }
		}

		[NodeProperty( "CmdLine", IsSubNode = true )]
		protected CmdLineUILogic Node_CmdLine
		{
			// This reads the logic through the window, which was constructed with the same logic
			// instance in OnInit.
			get { return cmdLineWindow.Logic; }
		}

		[NodeProperty( "BuildinMethods", IsSubNode = true )]
		protected BuildinMethods BuildinMethods
		{
			get { return buildinMethods; }
		}
		#endregion

		#region Public Props

		public CmdDB CmdDB
		{
			get { return cmdDB; }
		}

		public NodeResolver Resolver
		{
			get { return root.Resolver; }
		}

		public KeyCommandsDB KeyCommands
		{
			get { return keyCommands; }
		}

		public DataObjectImporters DataObjectImporter
		{
			get { return dataObjectImporter; }
		}

		public NodeIconLoader IconLoader
		{
			get { return iconLoader; }
		}

		public NodeThumbnailLoader ThumbnailLoader
		{
			get { return thumbnailLoader; }
		}

		[NodeProperty( "DataObjectExporter", IsSubNode = true )]
		public DataObjectExporters DataObjectExporter
		{
			get { return dataObjectExporter; }
		}

		[NodeProperty( "CmdDBLogic", IsSubNode = true )]
		public CmdDBLogic CmdDBLogic
		{
			get { return cmdDBLogic; }
		}

		public RootNsLookup Root
		{
			get { return root; }
		}

		public IApplication Application
		{
			get { return root; }
		}
		#endregion

		#region Buildin Methods

		[NodeMethod( NodeMethodModes.Auto, "Exit" )]
		public void Exit()
		{
			this.server.Shutdown();
		}

		[NodeMethod( NodeMethodModes.Auto, "ShowConfigWindow" )]
		public void ShowConfigWindow()
		{
			// Only one config window exists at a time. Its Closed handler clears the field, so the
			// next call builds a new one.
			if ( this.configWindow == null )
			{
				this.configWindow = new ConfigWindow( this );
				this.configWindow.Closed += new EventHandler( configWindow_Closed );
			}
			this.configWindow.Show();
			this.configWindow.Activate();
		}

		private void configWindow_Closed( object sender, EventArgs e )
		{
			this.configWindow = null;
		}
		#endregion

		#region HelpBox

		public void ShowAboutDialog()
		{
			if ( this.aboutDialog == null )
			{
				this.aboutDialog = new AboutDialog();
				this.aboutDialog.SetAppIcon( "o2.ico" );
				this.aboutDialog.SetAppUriRelative( "o2handler" );
				// Clearing the field on close lets the next ShowAboutDialog call create a fresh
				// dialog.
				this.aboutDialog.Closed += delegate { this.aboutDialog = null; };
			}

			this.aboutDialog.Show();
			this.aboutDialog.Activate();
		}
		#endregion

		#region Config

		public AppConfig Config
		{
			get { return this.config; }
			// Assigning a config raises ConfigChanged, pushes the new values into every component
			// through ApplyConfig, and saves the file synchronously.
			set
			{
				this.config = value;
				if ( ConfigChanged != null ) ConfigChanged( this, EventArgs.Empty );

				ApplyConfig();
				this.SaveConfig();
			}
		}

		public event EventHandler ConfigChanged;
		#endregion

		#region Config Methods

		private void ApplyConfig()
		{
			// Each value is read from the current config on every call, so replacing Config
			// re-tunes the delays, caches, tabs and timeouts already running.
			gcCollect.MinDelay = config.GCTimeSpan;
			this.cmdDBSave.DelayRange = config.CmdDbSaveDelay;
			this.historiesSave.DelayRange = config.HistorySaveDelay;
			this.recentsSave.DelayRange = config.RecentsSaveDelay;
			this.iconLoader.MinCacheCount = config.MinIconCacheCount;
			this.recents.Config = config.Recents;
			logic.UITabs.CmdLineConfig = config.CmdLineLogic.CmdLine;
			logic.UITabs.MaxTabCount = config.CmdLineLogic.MaxTabCount;
			logic.Timeout = config.CmdLineLogic.SelectedCompletedTimeout;
			// The finder source is rebuilt on each call, with key-history results first, then
			// full-name parsing, then the configured main finder.
			finder.Source = ConcatFinder.Concat
				(
					new KeyHistoryFinder( this.Resolver, histories ),
					new FullNameParserFinder( Resolver, fullNameParsers ),
					new CompoundMainFinder( Resolver, config.MainFinder ).TargetFinder
				);
			// The system key layer is reloaded from KeyCommandXml.System, and then the
			// activate-key toggle binding is added only when the config enables it.
			keyCommandsSystem.Load( KeyCommandXml.System );
			if ( config.ActivateKeyEnabled )
			{
				keyCommandsSystem.Add(
					new KeyTrigger( config.ActivateKey, true ),
					new KeyExecute( CmdLineWindow.CmdId_ToggleActivate, ArgumentsModes.Default, CmdRecordModes.Default )
				);
			}
			cmdLineWindow.Config = config.CmdLineWindow;
			UpdateNotifyIconVisible();
		}

		private void UpdateNotifyIconVisible()
		{
			bool isVisible = config.NotifyIconVisible;
			// The tray controls are created lazily, and only the first time the icon should be
			// visible. After that they are kept and only toggled.
			if ( notifyIconControls == null )
			{
				if ( !isVisible )
					return;

				notifyIconControls = new NotifyIconControls( this );
			}

			notifyIconControls.NotifyIconVisible = isVisible;
		}
		#endregion

		#region Private Methods

		private void ShowErrorMessage( string message )
		{
			ErrorDialog dialog = new ErrorDialog();
			dialog.Message = message;
			dialog.Show();
			dialog.Activate();
		}

		private void ApplyAppArg_Target( string target )
		{
			try
			{
				// A parse result that no node resolves to is reported through the same path as a
				// parse exception: the logic's error event, not a dialog.
				INode node = this.root.Resolver.GetNodeById( fullNameParsers.ParseFullName( target ) );
				if ( node == null )
					throw new Exception( string.Format( "移動先 {0} が見つかりません。", target ) );

				// The target opens in a new tab, so the current tab's state is left alone.
				logic.UITabs.ActivateNewTab();
				logic.CmdLinePart.EnterTo( node );
			}
			catch ( Exception e )
			{
				logic.RaiseErrorEvent( e );
			}
		}

		private void ApplyAppArg_Invoke( string value )
		{
			INodeMethod nodeMethod = null;
			BGQueueWork(
				delegate
				{
					// The value must have the form method:fullname, split at the first colon. For
					// example, "Open:a:b" gives the method "Open" and the node name "a:b". A value
					// with no colon is rejected.
					Match m = Regex.Match( value, "^([^:]+):(.*)$" );
					if ( !m.Success )
						throw new Exception( "メソッドの種類が指定されていません。" );
					
					NodeId nodeId = fullNameParsers.ParseFullName( m.Groups[2].Value );
					if ( nodeId == null )
						throw new Exception( "ノード名を解析できませんでした。" );

					INode node = this.Resolver.GetNodeById( nodeId );
					if ( node == null )
						throw new Exception( "ノードが見つかりません。" );

					// nodeMethod is captured by the closure, so the callback below invokes the
					// method that this background step resolved. The callback runs only when every
					// step here succeeded.
					nodeMethod = this.Resolver.ResolveMethod( node, m.Groups[1].Value );
					if ( nodeMethod == null )
						throw new Exception( "メソッドが見つかりません。" );

					// The Error handler reports failures raised while the method runs. Exceptions
					// thrown during resolution or by Invoke itself go to the catch delegate
					// instead.
					nodeMethod.Error += delegate( object sender, MessageEventArgs e )
					{
						string message = "コマンドラインオプション Invoke によるメソッド実行中にエラーが発生しました。\n{0}\n{1}";
						message = string.Format( message, value, e.Message );
						MessageBox.Show( message );
					};
				},
				() =>
				{
					nodeMethod.Invoke();
				},
				delegate( Exception e )
				{
					string message = "コマンドラインオプション Invoke の処理中にエラーが発生しました。\n{0}\n{1}";
					message = string.Format( message, value, e.Message );
					ShowErrorMessage( message );
				},
				null,
				WorkLevel.Normal
				);
		}

		/// <summary>
		/// The work runs inside the first delegate passed to BGThread.QueueWork. An exception there
		/// is stored and skips the callback. An exception from the callback is stored the same way.
		/// catchBlock then receives whichever error occurred, and finallyBlock runs in either case.
		/// </summary>
		private void BGQueueWork( Action work, Action callback, Action<Exception> catchBlock, Action finallyBlock, WorkLevel level )
		{
			if( work == null ) throw new ArgumentNullException( "work" );

			Exception error = null;
			this.BGThread.QueueWork(
				() =>
				{
					try
					{
						work();
					}
					catch( Exception ex1 )
					{
						error = ex1;
					}
				},
				() =>
				{
					if( callback != null && error == null )
					{
						try
						{
							callback();
						}
						catch( Exception ex2 )
						{
							error = ex2;
						}
					}
					if( error != null && catchBlock != null ) catchBlock( error );
					if( finallyBlock != null ) finallyBlock();
				}, level );
		}
		#endregion

		#region Logging

		[Conditional( "LOG" )]
		private static void Logging( string message )
		{
			// Each line is prefixed with the managed thread id, for example "1:Init...".
			message = string.Format( "{0}:{1}", Thread.CurrentThread.ManagedThreadId, message );
			Logger.Default.WriteLine( message );
		}
		#endregion

		#region Save And Backup

		private void SaveConfig()
		{
			// The live key commands and window settings are copied back into config first, so the
			// saved file reflects edits made since loading.
			config.KeyCommands = keyCommands.CommandsXml.ToArray();
			config.CmdLineWindow = cmdLineWindow.Config;
			SaveToAndBackupSurely( config, AppConfig.ConfigFilePath );
		}

		private void gcCollect_Raised( object sender, EventArgs e )
		{
			GC.Collect( GC.MaxGeneration );
		}

		private void cmdDB_DescendantChanged( object sender, EventArgs e )
		{
			this.cmdDBSave.Raise();
		}

		private void cmdDbSave_Raised( object sender, EventArgs e )
		{
			// The command database XML is taken here, when the handler runs. The recents and
			// histories lambdas call ToXml only when getValue is invoked, which may be on the
			// background thread.
			CmdDBXml value = this.cmdDB.ToXml();
			this.OnSaveRaised( cmdDBSave, () => value, CmdDBXml.DefaultFilePath );
		}

		private void recents_DescendantChanged( object sender, EventArgs e )
		{
			this.recentsSave.Raise();
		}

		private void recentsSave_Raised( object sender, EventArgs e )
		{
			// Any pending command database save is forced through before the recents file is
			// written.
			cmdDBSave.Flush();
			this.OnSaveRaised( recentsSave, () => recents.ToXml(), RecentsXml.DefaultFilePath );
		}

		private void histories_Modified( object sender, EventArgs e )
		{
			this.historiesSave.Raise();
		}

		private void historiesSave_Raised( object sender, EventArgs e )
		{
			// As with recents, the command database is flushed before histories are saved.
			cmdDBSave.Flush();
			this.OnSaveRaised( historiesSave, () => histories.ToXml(), KeyHistoriesXml.DefaultFilePath );
		}

		/// <summary>
		/// The lock serialises the temp, backup and move sequence between background saves and the
		/// synchronous saves made at shutdown or from SaveConfig.
		/// </summary>
		private object saveLock = new object();

		private void SaveToAndBackup<T>( T value, LocalPath filePath )
		{
			lock ( saveLock )
			{
				// The new content goes to name.tmp first, so a failure while writing leaves the
				// existing file untouched. Only after that write succeeds is the old file moved to
				// backup/<name>/ and the temp file moved into its place.
				LocalPath filePath_tmp = filePath + ".tmp";
				// The backup name is built from the file's own name plus today's date, so
				// every save on the same day targets one backup file; the existing one is deleted
				// first so only the last pre-save copy of the day is kept.
				LocalPath filePath_backup = filePath.Parent["backup"][filePath.Name] / LocalPath.ToPathFromDate( DateTime.Today ) + ".xml";

				IOUtility.SaveTo( value, filePath_tmp );

				if ( filePath.IsFile )
				{
					filePath_backup.Parent.SetDirectoryExists();
					if ( filePath_backup.IsFile )
						filePath_backup.Delete();
					filePath.MoveTo( filePath_backup );
				}
				filePath_tmp.MoveTo( filePath );
			}
		}

		private void SaveToAndBackupSurely<T>( T value, LocalPath filePath )
		{
			// The loop repeats the save until it succeeds or the user presses No in the Yes/No
			// error box. Pressing No leaves the file unsaved.
			while ( true )
			{
				try
				{
					SaveToAndBackup( value, filePath );
				}
				catch ( Exception ex )
				{
					string message = "\"{0}\" の保存に失敗しました。\n{1}\n\n";
					message += "再度保存を実行する場合は 「はい」 を、\n保存せずに終了する場合は 「いいえ」 を押して下さい。";
					message = string.Format( message, filePath, ex.Message );
					if ( MessageBox.Show( message, "エラー", MessageBoxButton.YesNo ) == MessageBoxResult.No )
						break;
					continue;
				}
				break;
			}
		}

		private void QueueSaveToAndBackup<T>( DelayEventDispatcher dispatcher, Func<T> getValue, LocalPath filePath )
		{
			// The dispatcher is disabled while the save is queued and re-enabled in the completion
			// delegate. If the write failed, Raise is called before re-enabling so another save is
			// scheduled. The exception itself is not shown.
			dispatcher.IsEnabled = false;
			bool succeeded = true;

			this.BGThread.QueueWork(
				() =>
				{
					try
					{
						SaveToAndBackup( getValue(), filePath );
					}
					catch ( Exception )
					{
						succeeded = false;
					}
				},
				() =>
				{
					if ( !succeeded )
						dispatcher.Raise();
					dispatcher.IsEnabled = true;
				} );
		}

		private void OnSaveRaised<T>( DelayEventDispatcher dispatcher, Func<T> getValue, LocalPath filePath )
		{
			// After OnQueryStopWorks has begun, saves run synchronously with retry prompts rather
			// than on the background thread.
			if ( isQueryStopWorks )
				SaveToAndBackupSurely( getValue(), filePath );
			else
				QueueSaveToAndBackup( dispatcher, getValue, filePath );
		}
		#endregion

		#region LoadConfig

		private bool LoadConfigFile<T>( LocalPath filePath, out T value ) where T : new()
		{
			try
			{
				value = IOUtility.LoadFrom<T>( filePath );
				return true;
			}
			catch ( Exception ex )
			{
				string message = "\"{0}\" の読み込み中にエラーが発生しました。\n{1}\n\n既定の設定を使用します。";
				MessageBox.Show( string.Format( message, filePath, ex.Message ), "エラー" );
				// default(T) is non-null only for value types. For classes, a fresh instance is
				// made through the new() constraint, so callers such as OnInit never receive a
				// null default. Any exception from loading returns false.
				value = default( T ) != null ?
						default( T ) :
						Activator.CreateInstance<T>();
				return false;
			}
		}
		#endregion
	}

	public static class AppThreadKeys
	{
		public static readonly object Shell = new object();
	}

	public class AppArgs
	{
		/// <summary>
		/// CommandLineParser.Parse fills these fields. A field left null means the option was not
		/// given, which OnInvokeCommand checks before acting.
		/// </summary>
		[CommandArgDefault]
		public string Target;
		public string Invoke;
		public String Keyword;
		public bool CloseNow;
	}
}
