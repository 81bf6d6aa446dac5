/*
 * A WPF window for the command line: a keyword box, a result list, and status and error views, all
 * driven by a CmdLineUILogic. The constructor binds keyword keys and the result list to the logic,
 * creates the views on the program's main thread, restores the saved config and applies it. Files
 * dropped as links are imported on drag-enter and added to the command DB on drop, while the
 * window's own result drags are turned away. Through node attributes the window exposes a
 * show/hide toggle and the screen position of the focused result. Closing the window shuts the
 * program down.
 */
using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using FrozenLib;
using FrozenLib.Model.UIModel;
using FrozenLib.Wpf;
using System.Windows.Threading;

using O2Lib;
using O2Lib.UI.Controls;
using O2Lib.Components;
using O2Lib.UI;
using O2Handler.Wpf.Common;
using O2Handler.Components;

namespace O2Handler.Wpf {
	public partial class CmdLineWindow : Window {
		public static NodeId NodeId = ApplicationNode.RootNodeId.CreateSubId(NodeName);
		public const string NodeName = "CmdLineWindow";
		public const string CmdName_ToggleActivate = "ToggleActivate";
		/// <summary>
		/// This depends on NodeId being set first, since static field initializers run in textual
		/// order, so it must stay below it.
		/// </summary>
		public static readonly NodeId CmdId_ToggleActivate = NodeId.CreateSubId(CmdName_ToggleActivate);

		private readonly CmdLineStatusView<BindOpCmdLineTabs, BindOpCmdLine> cmdLineStatusView;
		private readonly CmdLineErrorView cmdLineErrorView;
		private readonly ResultsDropSourceHelper resultsDropSourceHelper;
		private readonly HideOnCloseHelper closeHelper;
		private readonly GlassStyleHelper glassStyleHelper;
		private FolderPreviewWindowThread previewWindow;
		/// <summary>
		/// Filled on drag-enter when the data can be imported, and cleared on leave or drop; null
		/// means the current drag is refused.
		/// </summary>
		private CmdInfoPicking[] dropCmds;

		private CmdLineWindowConfig config = new CmdLineWindowConfig();
		private CmdLineUILogic logic;
		private Program program;

		public CmdLineWindow(Program program, CmdLineUILogic logic, CmdLineWindowConfig config) : base() {
			this.program = program;
			this.logic = logic;
			this.config = config;

			this.InitializeComponent();

			KeywordUIBinder keywordBinder = KeywordUIBinder.Bind(cmdLine_Keyword, logic);
			keywordBinder.CmdKeyDown += new KeySetEventHandler(keywordBinder_CmdKeyDown);
			keywordBinder.CanMultiSelect = true;

			logic.TargetChanged += new EventHandler(logic_TargetChanged);
			// Built only for its side effect of attaching to logic.ListUI, so no reference is
			// kept.
			new ListUIBinder(this);
			resultsDropSourceHelper = new ResultsDropSourceHelper(this);

			program.Application.QueryStopWorks += new EventHandler(Application_QueryStopWorks);

			cmdLineStatusView = CmdLineStatusView.Create(program.MainThread, logic);
			cmdLineStatusViewOwner.Content = cmdLineStatusView;

			cmdLineErrorView = CmdLineErrorView.Create(program.MainThread, logic);
			cmdLineErrorView.LineBackground = Brushes.White;
			cmdLineErrorViewOwner.Content = cmdLineErrorView;

			cmdLine_Keyword.Focus();

			O2ControlUtility.SetInitalImeState(this, InputMethodState.Off);
			closeHelper = new HideOnCloseHelper(this);
			glassStyleHelper = new GlassStyleHelper(this);
			new ImeDisplayHelper(this);
			// This must come after the status view, error view and glass helper exist, because
			// ApplyConfig writes to all of them.
			config.Restore(this);
			ApplyConfig();

			Closed += new EventHandler(this_Closed);
			PreviewKeyDown += new KeyEventHandler(this_PreviewKeyDown);
			LocationChanged += new EventHandler(this_LocationChanged);
			ContextMenuOpening += new ContextMenuEventHandler(this_ContextMenuOpening);

			PreviewDragEnter += new DragEventHandler(this_PreviewDragEnter);
			PreviewDragLeave += new DragEventHandler(this_PreviewDragLeave);
			PreviewDragOver += new DragEventHandler(this_PreviewDragOver);
			PreviewDrop += new DragEventHandler(this_PreviewDrop);
			cmdLine_Results.MouseDoubleClick += new MouseButtonEventHandler(cmdLine_Results_MouseDoubleClick);

			// With these cleared no built-in menu shows, and this_ContextMenuOpening opens the
			// shell menu instead.
			cmdLine_Keyword.ContextMenu = null;
			cmdLine_Results.ContextMenu = null;
		}
		public CmdLineWindowConfig Config {
			get { return config; }
			set {
				// Null is refused because ApplyConfig reads from config right away.
				if (value == null) throw new ArgumentNullException("value");
				config = value;
				ApplyConfig();
			}
		}
		public void CloseSurely() {
			closeHelper.Close();
		}

		private void ApplyConfig() {
			cmdLineStatusView.ShowTabsTime = config.ShowTabsTime.Value;
			cmdLineErrorView.ShowErrorTime = config.ShowErrorTime.Value;

			MinWidth = config.MinWidth;
			MaxWidth = config.MaxWidth;
			UpdateMaxHeight();

			glassStyleHelper.IsEnabled = config.GlassStyleEnabled;

			// The preview window is always disposed and then rebuilt only when enabled.
			// Re-applying a config therefore drops the old thread, and turning preview off removes
			// it.
			DetachPreviewWindow();
			if (config.PreviewEnabled) {
				AttachPreviewWindow();
			}
		}

		public CmdLineUILogic Logic {
			get { return logic; }
		}

		#region イベント
		#region 終了のやり方
		/// <summary>
		/// The config is saved while the window still has its current size and place, and then the
		/// tabs are disposed.
		/// </summary>
		private void Application_QueryStopWorks(object sender, EventArgs e) {
			config.Save(this);
			logic.UITabs.Dispose();
		}
		private void this_Closed(object sender, EventArgs e) {
			DetachPreviewWindow();
			program.Shutdown();
		}
		#endregion

		/// <summary>
		/// Tunneling handler: any key pressed anywhere in the window first moves focus to the
		/// keyword box, so typing always goes there.
		/// </summary>
		private void this_PreviewKeyDown(object sender, KeyEventArgs e) {
			cmdLine_Keyword.Focus();
		}

		/// <summary>
		/// Moving the window changes how much work area is left below it, so the height cap is
		/// worked out again.
		/// </summary>
		private void this_LocationChanged(object sender, EventArgs e) {
			UpdateMaxHeight();
		}
		private void this_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			try {
				// WPF reports CursorLeft as -1 when the menu is opened from the keyboard. For a
				// mouse click, popupLeftTop stays null.
				bool isKeyboardInvoked = e.CursorLeft == -1;

				INode[] selectedNodes = logic.GetActivePartSelectedNodes();
				Point? popupLeftTop = null;
				if (isKeyboardInvoked) {
					int index = logic.ListUI.FocusedIndex;
					if (index != -1) {
						var item = (ListViewItem)cmdLine_Results.Items[index];
						var result = (FinderResultControl)item.Content;
						popupLeftTop = result.GetDefaultContextMenuLocation();
					}
				}

				ShellContextMenu.Open(this, popupLeftTop, selectedNodes);
			} catch (Exception ex) { logic.RaiseErrorEvent(ex); }
			e.Handled = true;
		}
		#region DragAndDrop
		private void this_PreviewDragEnter(object sender, DragEventArgs e) {
			e.Handled = true;
			e.Effects = DragDropEffects.None;

			// This refuses drops of results dragged from this same window.
			if (resultsDropSourceHelper.IsDrag) return;

			// Only linking is offered; a source that doesn't allow Link gets no drop effect.
			var requeredEffects = e.AllowedEffects & DragDropEffects.Link;
			if (requeredEffects == DragDropEffects.None) return;

			dropCmds = program.DataObjectImporter.Import(e.Data);
			if (dropCmds == null) return;

			e.Effects = DragDropEffects.Link;
		}
		/// <summary>
		/// Repeats the decision made on enter, since WPF resets Effects on each over event.
		/// </summary>
		private void this_PreviewDragOver(object sender, DragEventArgs e) {
			if (dropCmds == null) e.Effects = DragDropEffects.None;
			else e.Effects = DragDropEffects.Link;
			e.Handled = true;
		}
		private void this_PreviewDragLeave(object sender, DragEventArgs e) {
			e.Handled = true;
			dropCmds = null;
		}
		private void this_PreviewDrop(object sender, DragEventArgs e) {
			e.Handled = true;
			foreach (var cmd in dropCmds)
				program.CmdDBLogic.AddCmd(cmd);
			dropCmds = null;
		}
		private void cmdLine_Results_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// A double-click opens the selection, passing arguments by reference and recording the
			// run as an execute.
			logic.DoExecute(NodeMethods.Open.MethodNsNodeId, ArgumentsModes.Reference, CmdRecordModes.Execute);
		}
		#endregion

		private void logic_TargetChanged(object sender, EventArgs e) {
			Title = logic.TargetTitle;
		}
		private void keywordBinder_CmdKeyDown(object sender, KeySetEventArgs e) {
			// Keys that another handler has already taken are left alone; otherwise the logic
			// decides whether the key was used.
			if (e.Handled) return;
			e.Handled = logic.OnKeyDown(e.Key);
		}
		#endregion

		#region Node
		[NodeMethod(NodeMethodModes.Normal, CmdName_ToggleActivate)]
		private void Cmd_ToggleActivate() {
			// It hides only when it is both active and visible. A window that is visible but
			// behind others gets brought forward and focused rather than hidden.
			if (IsActive && Visibility == Visibility.Visible) {
				Hide();
			} else {
				Show();
				Activate();
				logic.SelectAllKeyword();
				cmdLine_Keyword.Focus();
			}
		}
		[NodeProperty("SelectedNodePopupLeft")]
		private int SelectedNodePopupLeft {
			// The cast to int drops the fraction of the screen coordinate.
			get { return (int)SelectedNodePopupLeftTop.X; }
		}
		[NodeProperty("SelectedNodePopupTop")]
		private int SelectedNodePopupTop {
			get { return (int)SelectedNodePopupLeftTop.Y; }
		}
		/// <summary>
		/// Runs synchronously on the window's dispatcher at Send priority, so it can be read from a
		/// non-UI thread. It returns (0,0) when nothing is focused. Otherwise it gives the screen
		/// point half the item height in from the item's top-left corner; for a 20 px item that is
		/// (10,10) relative to the item. Left and Top each make their own call, so a focus change
		/// between them can mix two items.
		/// </summary>
		private Point SelectedNodePopupLeftTop {
			get {
				Point result = new Point();
				Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => {
					int index = logic.ListUI.FocusedIndex;
					if (index == -1) return;
					var item = (ListViewItem)cmdLine_Results.Items[index];
					double height = item.ActualHeight;
					result = item.PointToScreen(new Point(height / 2, height / 2));
				}));
				return result;
			}
		}
		#endregion

		#region 色々メソッド
		/// <summary>
		/// Makes one FinderResultControl for each result item in the list.
		/// </summary>
		class ListUIBinder : ListUIBinderBase<FinderResult, ICancelable> {
			private readonly CmdLineWindow owner;
			public ListUIBinder(CmdLineWindow owner) : base(owner.cmdLine_Results) {
				this.owner = owner;
				Attach(owner.logic.ListUI);
			}
			protected override System.Windows.UIElement OnItemInit(ItemType item) {
				return new FinderResultControl(item.Item);
			}
		}
		private void AttachPreviewWindow() {
			previewWindow = new FolderPreviewWindowThread(program, logic, this);
		}

		private void DetachPreviewWindow() {
			if (previewWindow == null) return;
			previewWindow.Dispose();
			previewWindow = null;
		}

		/// <summary>
		/// The cap is the configured maximum, cut down to the space from Top to the bottom of the
		/// work area, with a floor of 100. For example, a maximum of 600 with Top at 700 and bottom
		/// at 1040 gives 340, while Top at 1000 gives 40, which is raised to 100. While Top is NaN,
		/// before the window is placed, only the configured maximum applies.
		/// </summary>
		private void UpdateMaxHeight() {
			double height = config.MaxHeight;
			if (!double.IsNaN(Top))
				height = Math.Min(height, SystemParameters.WorkArea.Bottom - Top);
			MaxHeight = height = Math.Max(height, 100);
		}

		#region ドラッグ
		/// <summary>
		/// Exports the nodes of the selected results as the data being dragged.
		/// </summary>
		class ResultsDropSourceHelper : ListViewDropSourceHelperBase {
			private readonly CmdLineWindow owner;
			public ResultsDropSourceHelper(CmdLineWindow owner) : base(owner.cmdLine_Results) {
				this.owner = owner;
			}

			protected override IDataObject GetDataObject() {
				INode[] nodes = owner.logic.ListUI.SelectedItems.Select(i => i.Value.Node).ToArray();
				return owner.program.DataObjectExporter.Export(nodes);
			}
		}
		#endregion
		#endregion
	}
}
