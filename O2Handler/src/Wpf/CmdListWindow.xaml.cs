/*
 * A WPF window for browsing and editing the command database, with a folder tree (root and trash)
 * and a list of the selected folder's commands. Selecting a folder repoints the shared items set
 * at that folder's items, and the list shows them through ItemType wrappers. Drags onto the list
 * or onto tree folders go through GetEffect to choose the effect and DoDrop to act. DoDrop either
 * moves existing commands found by node id or creates new commands from imported pickings. Routed
 * commands act on the tree or on the list selection depending on which control raised them, and
 * run node methods found through the resolver. Failures are shown in the error view.
 */
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.IO;
using FrozenLib.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using O2Handler.Components;
using O2Handler.Components.DataObjects;
using O2Handler.Components.KeyCommands;
using O2Handler.Components.OldVersion_02;
using O2Handler.CommandDatabase;
using O2Lib;
using O2Lib.UI.Controls;
using O2Handler.Wpf.Common;
using O2Lib.UI;

namespace O2Handler.Wpf
{
    public partial class CmdListWindow : Window
    {
        /// <summary>
        /// logic must be set before folderViewLogic is built, because UILogic_Tree reads the
        /// database roots from it; the tree logic also needs folderView, so it comes after
        /// InitializeComponent.
        /// </summary>
        public CmdListWindow(Program program, CmdFolder selected)
        {
            if (program == null) throw new ArgumentNullException("program");

            this.program = program;
            logic = program.CmdDBLogic;

            InitializeComponent();

            folderViewLogic = new UILogic_Tree(this);

            // Each CmdBase in the current source is wrapped in an ItemType, and the list view
            // binds to those wrappers.
            itemsView.ItemsSource = NotifySetSourceBinder.Bind(items.ToSyncSet(i => new ItemType(this, i)));
            folderView.SelectedItemChanged += cmdFolders_SelectedItemChanged;
            Closed += CmdListWindow_Closed;

            errorView = new CmdLineErrorView(program.MainThread);
            errorViewOwner.Content = errorView;

            itemsViewDropSourceHelper = new ItemsViewDropSourceHelper(this);

            new GridViewSortHelper(itemsView);

            // With no folder given, the window opens on the database root.
            if (selected == null) selected = logic.CmdDB.Root;
            folderViewLogic.SelectedItem = selected;

            itemsView.Focus();


            // Preview events tunnel, so the window handles drags before elements inside the list
            // do, and marks them handled.
            itemsView.PreviewDragEnter += itemsView_DragEnter;
            itemsView.PreviewDragOver += itemsView_DragOver;
            itemsView.PreviewDrop += itemsView_Drop;

            MenuUtility.SetNoTabStop(menu);

            Loaded += this_Loaded;
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is requested again once loaded, since before that the list may not be able to
            // take focus.
            itemsView.Focus();
        }

        void cmdFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CmdFolder folder = folderViewLogic.SelectedItem;

            // With no folder selected the list is emptied rather than left showing the previous
            // folder.
            if (folder == null) items.ClearSource();
            else items.Source = folder.Items;

            // Scrolls back to the top so a newly shown folder starts at its first command.
            if (itemsView.Items.Count != 0) itemsView.ScrollIntoView(itemsView.Items[0]);

            TreeViewItem newItem = (TreeViewItem)e.NewValue;
            if (newItem != null) TreeViewUtility.EnsureVisibleItem(newItem);
        }

        void CmdListWindow_Closed(object sender, EventArgs e)
        {
            // Detaches the list from the folder's item set when the window goes away.
            items.ClearSource();
        }


        private void itemsView_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;

            // A drag that starts from this list gets no effect, so a command cannot be dropped
            // back onto its own folder's list.
            dropEffect = itemsViewDropSourceHelper.IsDrag ? DragDropEffects.None : GetEffect(e.Data);
            e.Effects = dropEffect & e.AllowedEffects;
        }

        private void itemsView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = dropEffect & e.AllowedEffects;
            e.Handled = true;
        }

        private void itemsView_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;

            // A drop on the list always targets the folder selected in the tree.
            DoDrop(this.CurrentFolder, e.Data);
        }

        private void CmdExecute_Close(object target, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void CmdExecute_AddFolder(object target, ExecutedRoutedEventArgs e)
        {
            if (this.CurrentFolder == null) return;
            logic.AddCmdFolder(this.CurrentFolder);
        }

        private void CanExecute_AddFolder(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentFolder != null;
        }

        private void CmdExecute_AddCommand(object target, ExecutedRoutedEventArgs e)
        {
            if (this.CurrentFolder == null) return;
            logic.AddCmd(this.CurrentFolder);
        }

        private void CanExecute_AddCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentFolder != null;
        }

        private void CmdExecute_Paste(object target, ExecutedRoutedEventArgs e)
        {
            if (this.CurrentFolder == null) return;

            // Clipboard import failures are shown in the error view instead of propagating out of
            // the command handler.
            try
            {
                logic.AddCmdsFromClipboard(this.CurrentFolder);
            }
            catch (Exception ex)
            {
                errorView.AddMessage(ex.Message);
            }
        }

        private void CanExecute_Paste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentFolder != null;
        }

        private void CmdExecute_Properties(object target, ExecutedRoutedEventArgs e)
        {
            // target is the control the command was executed on; ToNodes maps it to the current
            // folder or the selected commands.
            this.Run(NodeMethods_O2HandlerCore.ShowProperty.MethodNsNodeId, this.ToNodes(target));
        }

        private void CanExecute_Properties(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute checks the sender, while the Execute handlers map the target.
            e.CanExecute = this.IsExistNodes(sender);
        }

        private void CmdExecute_Copy(object target, ExecutedRoutedEventArgs e)
        {
            this.Run(DataObjectExporters.CmdId_CopyToClipboard, ToNodes(target));
        }

        private void CanExecute_Copy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsExistNodes(sender);
        }

        private void CmdExecute_Delete(object target, ExecutedRoutedEventArgs e)
        {
            this.Run(NodeMethods.Delete.MethodNsNodeId, ToNodes(target));
        }

        private void CanExecute_Delete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsExistNodes(sender);
        }

        private void CmdExecute_StartupManager(object target, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Disposing the Process object releases its handle only; the started program keeps
                // running.
                using(System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = LocalPath.ApplicationDirectory["O2StartupManager.exe"];
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                errorView.AddMessage(ex.Message);
            }
        }

        private void CmdExecute_Config(object target, ExecutedRoutedEventArgs e)
        {
            program.ShowConfigWindow();
        }

        private void CmdExecute_About(object target, ExecutedRoutedEventArgs e)
        {
            program.ShowAboutDialog();
        }

        /// <summary>
        /// Loads commands from an XML file and creates one command node per entry in the selected
        /// folder, using the keyword as name and the comment as description. Any failure, including
        /// a load error, goes to the error view.
        /// </summary>
        private void CmdExecute_Import_OCmdDB02Xml(object target, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "XML ファイル(*.xml)|*.xml|全てのファイル(*.*)|*.*";

            if (dialog.ShowDialog() != true) return;

            try
            {
                CmdFolder folder = folderViewLogic.SelectedItem;
                Command[] commands = Command.Load(dialog.FileName);

                foreach (var command in commands)
                {
                    CmdNode cmd = folder.CreateSubNode(command.Keyword, command.ToLinkTarget());
                    cmd.Description = command.Comment;
                }
            }
            catch (Exception ex)
            {
                errorView.AddMessage(ex.Message);
            }
        }

        private NodeResolver resolver
        {
            get { return logic.Resolver; }
        }

        /// <summary>
        /// Builds a fresh array on each read, in the list view's selection order.
        /// </summary>
        private INode[] SelectedNodes
        {
            get
            {
                List<INode> result = new List<INode>();

                foreach (ItemType item in itemsView.SelectedItems)
                {
                    result.Add(item.Node);
                }

                return result.ToArray();
            }
        }

        private CmdFolder CurrentFolder
        {
            get
            {
                return folderViewLogic.SelectedItem;
            }
        }

        /// <summary>
        /// Node ids that all resolve to commands allow Copy, Move and Link; otherwise, data the
        /// importer can turn into at least one picking allows Link only; anything else gets None.
        /// DoDrop checks the same two sources in the same order.
        /// </summary>
        private DragDropEffects GetEffect(IDataObject source)
        {
            NodeId[] ids = NodeIdDataObjects.GetData(resolver, source);

            if (IsCmdIds(ids)) return DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;

            var pickings = program.DataObjectImporter.Import(source);

            if (pickings != null && pickings.Length != 0) return DragDropEffects.Link;

            return DragDropEffects.None;
        }

        private bool IsCmdIds(NodeId[] ids)
        {
            // An empty or missing id array is not treated as commands, so the caller falls through
            // to the importer.
            if (ids == null || ids.Length == 0) return false;

            foreach (NodeId id in ids)
            {
                if (!(resolver.GetNodeById(id) is CmdBase)) return false;
            }

            return true;
        }

        /// <summary>
        /// Every id is checked before any command moves, so one bad id aborts the whole move. For
        /// example, with three ids where the third is already in target, the exception is thrown
        /// and nothing moves. Returns false only when there are no ids, so DoDrop can try importing
        /// instead.
        /// </summary>
        private bool TryMoveTo(CmdFolder target, NodeId[] ids)
        {
            if (ids == null || ids.Length == 0) return false;

            List<CmdBase> cmds = new List<CmdBase>();
            foreach (NodeId id in ids)
            {
                CmdBase cmd = resolver.GetNodeById(id) as CmdBase;

                if (cmd == null) throw new Exception("空のコマンドが含まれています。");
                if (cmd.Owner == target) throw new Exception("移動元と移動先が同じフォルダです。");
                if (!cmd.CanMoveTo(target)) throw new Exception("移動できません。");

                cmds.Add(cmd);
            }

            foreach (CmdBase cmd in cmds) cmd.MoveTo(target);

            return true;
        }

        private bool TryCreateCmds(CmdFolder target, CmdInfoPicking[] pickings)
        {
            if (pickings == null || pickings.Length == 0) return false;

            foreach (CmdInfoPicking picking in pickings)
            {
                // Only the first pick of each picking is used to create a command.
                CmdInfoPick pick = picking.Items[0];

                CmdNode cmd = target.CreateSubNode(pick.Name, pick.LinkTarget);
                cmd.Description = pick.Description;
            }

            return true;
        }


        /// <summary>
        /// The drop effect is not consulted: node ids in the data always lead to a move, and only
        /// their absence leads to creating commands. Exceptions from either path, such as
        /// TryMoveTo's checks, end up in the error view.
        /// </summary>
        private void DoDrop(CmdFolder target, IDataObject data)
        {
            try
            {
                NodeId[] ids = NodeIdDataObjects.GetData(resolver, data);
                if (TryMoveTo(target, ids)) return;

                CmdInfoPicking[] pickings = program.DataObjectImporter.Import(data);
                if (TryCreateCmds(target, pickings)) return;
            }
            catch (Exception ex)
            {
                errorView.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// The folder tree counts as having a node when a folder is selected, and the list when at
        /// least one command is selected; any other sender has none.
        /// </summary>
        private bool IsExistNodes(object sender)
        {
            if (sender == folderView) return this.CurrentFolder != null;

            return sender == itemsView && itemsView.SelectedItems.Count != 0;
        }

        private INode[] ToNodes(object target)
        {
            // The current folder may be null here, giving an array holding one null entry.
            if (target == folderView) return new INode[] { this.CurrentFolder };

            if (target == itemsView) return this.SelectedNodes;

            return new INode[] { };
        }

        /// <summary>
        /// Looks up the verb node, binds it to the nodes as its arguments, and asks the bound node
        /// for its Open method with no extra arguments. A failed bind yields null, which Run
        /// reports.
        /// </summary>
        private INodeMethod GetMethod(NodeId verbId, INode[] nodes)
        {
            INode verb = resolver.GetNodeById(verbId);

            verb = resolver.Bind(verb, nodes, true);

            if (verb == null) return null;

            return verb.GetMethod(resolver, NodeMethods.Open.Name, EmptyArray<INode[]>.Default);
        }

        private void Run(NodeId verbId, INode[] arguments)
        {
            Run(GetMethod(verbId, arguments));
        }

        private void Run(INodeMethod method)
        {
            if (method == null)
            {
                errorView.AddMessage("メソッドが見つかりません。");
                return;
            }

            // The error handler is attached before Invoke, so errors raised during the call reach
            // the error view.
            method.Error += method_Error;

            method.Invoke();
        }

        private void method_Error(object sender, MessageEventArgs e)
        {
            errorView.AddMessage(e.Message);
        }

        #region Inner class

        /// <summary>
        /// The tree has exactly two fixed roots, the database root and the trash; each folder's
        /// children come from its Folders set.
        /// </summary>
        private class UILogic_Tree : UILogic_NotifySet_TreeView<CmdFolder>
        {
            public UILogic_Tree(CmdListWindow owner) : base(owner.folderView)
            {
                this.owner = owner;

                var db = owner.logic.CmdDB;
                var set = new FixedNotifySet<CmdFolder>(db.Root, db.Trash);
                this.SetRoots(set);
            }

            /// <summary>
            /// Each folder header is made a drop target, so commands can be dropped onto any folder
            /// in the tree, not just the selected one.
            /// </summary>
            protected override object ToHeader(CmdFolder value)
            {
                CmdListTreeViewItem item = new CmdListTreeViewItem(value, ToText(value));
                O2ControlUtility.AttachDragTargetDisplay(item);
                item.AllowDrop = true;
                item.DragEnter += item_DragEnter;
                item.DragOver += item_DragOver;
                item.Drop += item_Drop;
                return item;
            }

            private void item_DragEnter(object sender, DragEventArgs e)
            {
                // Unlike the list, no drag-source check is made here, so commands dragged out of
                // the list can be dropped on tree folders.
                dropEffect = owner.GetEffect(e.Data);
                e.Effects = dropEffect & e.AllowedEffects;

                e.Handled = true;
            }

            private void item_DragOver(object sender, DragEventArgs e)
            {
                e.Effects = dropEffect & e.AllowedEffects;

                e.Handled = true;
            }

            private void item_Drop(object sender, DragEventArgs e)
            {
                e.Handled = true;

                var item = (CmdListTreeViewItem)sender;

                // The drop target is the folder of the header under the pointer, not the selected
                // folder.
                owner.DoDrop((CmdFolder)item.Node, e.Data);
            }

            private string ToText(CmdFolder value)
            {
                CmdDB db = owner.logic.CmdDB;

                // The two roots get fixed labels; other folders pass null.
                if (value == db.Root) return "有効なコマンド";

                if (value == db.Trash) return "ごみ箱";

                return null;
            }

            protected override INotifySet<CmdFolder> ToSubItems(CmdFolder value)
            {
                return value.Folders;
            }

            private readonly CmdListWindow owner;
            private DragDropEffects dropEffect;
        }

        /// <summary>
        /// Wraps one command for display in the list view. The link target text is loaded
        /// asynchronously, and LinkTargetAsyncChanged is raised when it arrives.
        /// </summary>
        private class ItemType
        {
            public ItemType(CmdListWindow owner, CmdBase item)
            {
                if (owner == null) throw new ArgumentNullException("owner");
                if (item == null) throw new ArgumentNullException("item");

                this.item = item;
                this.owner = owner;
                this.linkTarget = AsyncNodePropertyTextLoader.Create(NodeProperties.LinkTarget, item);
                linkTarget.Loaded += linkTarget_Loaded;
            }

            public INode Node
            {
                get { return item; }
            }

            public string Name
            {
                get { return item.Name; }
            }

            public string LinkTarget
            {
                // GetValue is used for the blocking read; LinkTargetAsync uses TryGetValue, which
                // may return before the value has loaded.
                get { return linkTarget.GetValue(); }
            }

            public string LinkTargetAsync
            {
                get { return linkTarget.TryGetValue(); }
            }

            public event EventHandler LinkTargetAsyncChanged
            {
                // Subscriptions are serialized with a lock on this wrapper.
                add
                {
                    lock (this) linkTargetAsyncChanged += value;
                }
                remove
                {
                    lock (this) linkTargetAsyncChanged -= value;
                }
            }

            private void linkTarget_Loaded(object sender, EventArgs e)
            {
                if (linkTargetAsyncChanged != null) linkTargetAsyncChanged(this, EventArgs.Empty);
            }

            public string FolderLevelDisplay
            {
                get
                {
                    FolderLevels level = item.FolderLevel;
                    // Disabled folder levels show as an empty cell rather than a display name.
                    if (level == FolderLevels.Disable) return string.Empty;

                    return FolderLevelsUtility.ToDisplayName(item.FolderLevel);
                }
            }

            public FolderLevels FolderLevel
            {
                get { return item.FolderLevel; }
            }

            public KeyTriggers KeyTriggers
            {
                get
                {
                    // Builds a new KeyTriggers on every read from the key commands whose verb is
                    // this command's id, so the value reflects current bindings.
                    return new KeyTriggers
                    (
                        owner.logic.KeyCommands.GetCommandsByVerb(item.Id).
                            Select(i => i.Trigger).
                            ToArray()
                    );
                }
            }

            private readonly CmdListWindow owner;
            private readonly CmdBase item;
            private readonly AsyncNodePropertyTextLoader linkTarget;
            private EventHandler linkTargetAsyncChanged;
        }

        /// <summary>
        /// A comparable wrapper around a command's key triggers, so the list column can be sorted.
        /// Its text joins the triggers with commas; for example, two triggers A and B display as
        /// "A,B".
        /// </summary>
        private class KeyTriggers : IComparable<KeyTriggers>, IComparable
        {
            public KeyTriggers(KeyTrigger[] triggers)
            {
                this.triggers = triggers;
            }

            public override string ToString()
            {
                var builder = new System.Text.StringBuilder();

                for(int i = 0; i < triggers.Length; i++)
                {
                    if (i != 0) builder.Append(",");
                    builder.Append(triggers[i]);
                }

                return builder.ToString();
            }

            #region IComparable

            public int CompareTo(KeyTriggers other)
            {
                return triggers.ListCompare(other.triggers);
            }

            public int CompareTo(object obj)
            {
                // Any object other than a KeyTriggers fails the cast and throws.
                return CompareTo((KeyTriggers)obj);
            }

            #endregion
            private KeyTrigger[] triggers;
        }

        /// <summary>
        /// Supplies the exported data when a drag starts from the list. Its IsDrag flag lets the
        /// list's own DragEnter refuse drops that come from itself.
        /// </summary>
        private class ItemsViewDropSourceHelper : ListViewDropSourceHelperBase
        {
            public ItemsViewDropSourceHelper(CmdListWindow owner) : base(owner.itemsView)
            {
                this.owner = owner;
            }

            protected override System.Windows.IDataObject GetDataObject()
            {
                return owner.program.DataObjectExporter.Export(owner.SelectedNodes);
            }

            private readonly CmdListWindow owner;
        }
        #endregion

        #region field

        private readonly Program program;
        private readonly CmdDBLogic logic;

        private readonly UILogic_Tree folderViewLogic;

        /// <summary>
        /// A single set whose source is swapped on each folder change, so the list's binding stays
        /// the same.
        /// </summary>
        private readonly NotifySetRef<CmdBase> items = new NotifySetRef<CmdBase>();

        private readonly CmdLineErrorView errorView;

        private readonly ItemsViewDropSourceHelper itemsViewDropSourceHelper;
        /// <summary>
        /// Cached between the list's DragEnter and DragOver; the tree keeps its own copy in
        /// UILogic_Tree.
        /// </summary>
        private DragDropEffects dropEffect;

        #endregion
    }
}
