/*
 * Opens the windows that edit, add and list commands in the command database, and exposes these
 * actions as node methods. Each action is registered under a NodeId beneath the application root.
 * Editing keeps at most one edit window per command number and brings an open window forward
 * instead of opening another. Every add path builds or receives a CmdInfoPicking and ends in the
 * two-argument AddCmd, which opens an add window. An add that names no folder uses the addTarget
 * given at construction. The data these windows use comes from the Program this object wraps: the
 * database, key commands and resolver.
 */
using FrozenLib.Collections;
using O2Handler.CommandDatabase;
using O2Handler.Components.KeyCommands;
using O2Handler.Wpf;
using O2Lib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O2Handler.Components
{
    public class CmdDBLogic
    {
        public const string NodeName = "CmdDBLogic";
        public const string CmdName_EditCmd = "Edit";
        public const string CmdName_AddCmd = "AddCmd";
        public const string CmdName_AddCmdsFromClipboard = "AddCmdsFromClipboard";
        public const string CmdName_ShowCmdList = "ShowCmdList";

        /// <summary>
        /// Each CmdId_* is a child of this NodeId and is built from the matching CmdName_*
        /// constant, which is the same name the NodeMethod attributes below use.
        /// </summary>
        public static readonly NodeId NodeId = ApplicationNode.RootNodeId.CreateSubId(NodeName);
        public static readonly NodeId CmdId_EditCmd = NodeId.CreateSubId(CmdName_EditCmd);
        public static readonly NodeId CmdId_AddCmd = NodeId.CreateSubId(CmdName_AddCmd);
        public static readonly NodeId CmdId_AddCmdsFromClipboard = NodeId.CreateSubId(CmdName_AddCmdsFromClipboard);
        public static readonly NodeId CmdId_ShowCmdList = NodeId.CreateSubId(CmdName_ShowCmdList);

        private readonly NodeIdViewFactory factory;
        private readonly Program program;
        /// <summary>
        /// Default folder for every add overload that takes no target.
        /// </summary>
        private readonly CmdFolder addTarget;
        /// <summary>
        /// Keyed by CmdBase.NO. An entry is added once the window is initialised and removed by the
        /// window's Closed handler.
        /// </summary>
        private readonly Dictionary<long, CmdEditWindow> table = new Dictionary<long, CmdEditWindow>();

        public CmdDBLogic(Program program, CmdFolder addTarget)
        {
            if (program == null) throw new ArgumentNullException("program");
            if (addTarget == null) throw new ArgumentNullException("addTarget");
            this.program = program;
            this.addTarget = addTarget;
            // Built once from the program's resolver and handed to windows through the
            // NodeIdViewFactory property.
            factory = new NodeIdViewFactory(program.Resolver);
        }

        public KeyCommandsDB KeyCommands
        {
            get { return program.KeyCommands; }
        }

        public INodeIdViewFactory NodeIdViewFactory
        {
            get { return factory; }
        }

        public CmdDB CmdDB
        {
            get { return program.CmdDB; }
        }

        public NodeResolver Resolver
        {
            get { return program.Resolver; }
        }

        [NodeMethod(NodeMethodModes.None, CmdName_EditCmd)]
        public void EditCmd(INode node)
        {
            // Folders are edited too: the edit window hides what only node commands have.
            var cmd = node as CmdBase;
            // Only CmdBase nodes are accepted; any other node, or null, throws.
            if (cmd == null) throw new ArgumentException();

            CmdEditWindow window;
            // Editing the same NO again brings the open window forward instead of opening a second
            // one.
            if (table.TryGetValue(cmd.NO, out window))
            {
                window.Activate();
                return;
            }

            window = new CmdEditWindow();
            // Removing the entry by cmd.NO when the window closes lets a later edit of that
            // command open a new window.
            window.Closed += (sender, e) => table.Remove(cmd.NO);
            window.Init(this, cmd);
            window.Activate();
            // The entry is added only after Init and Activate return, so if Init throws, the table
            // gets no entry for this command.
            table.Add(cmd.NO, window);
        }

        [NodeMethod(NodeMethodModes.None, CmdName_AddCmd)]
        public void AddCmd(INode[][] nodes)
        {
            // An empty outer array does nothing.
            if (nodes.Length == 0) return;

            var targets = new INode[nodes[0].Length];
            // The first row holds the targets; whatever Subset yields from index 1 is shared
            // context passed with every target.
            var rest = ListAlgorithm.Subset(nodes, 1).ToArray();
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i] = nodes[0][i];
            }
            // With no targets, a default picking opens at addTarget; the loops below then run zero
            // times.
            if (targets.Length == 0)
            {
                AddCmd();
            }

            var pickings = new CmdInfoPicking[targets.Length];
            for (int i = 0; i < pickings.Length; i++)
            {
                // Example: nodes = [[a, b], [x]] gives two pickings, one for a and one for b, each
                // built with the same rest, so two add windows open.
                pickings[i] = CmdInfoPicking.Create(Resolver, targets[i], rest);
            }
            foreach (var picking in pickings)
            {
                AddCmd(picking);
            }
        }

        [NodeMethod(NodeMethodModes.None, CmdName_AddCmdsFromClipboard)]
        public void AddCmdsFromClipboard()
        {
            AddCmdsFromClipboard(addTarget);
        }

        public void AddCmdsFromClipboard(CmdFolder target)
        {
            var pickings = program.DataObjectImporter.GetFromClipboard();
            // A null result from the importer throws; otherwise each picking opens its own add
            // window for the same target.
            if (pickings == null)
                throw new Exception("クリップボードからコマンドを取得できませんでした。");
            foreach (var picking in pickings)
            {
                AddCmd(picking, target);
            }
        }

        public void AddCmd()
        {
            AddCmd(addTarget);
        }

        public void AddCmd(CmdFolder target)
        {
            if (target == null) throw new ArgumentNullException("target");

            string name = "新しいコマンド";
            var picks = new List<CmdInfoPick>();
            picks.Add(new CmdInfoPick(new CmdInfo(name, LocalFileSystem.LocalFileRoot.FromFilePath("")), "ファイル"));
            picks.Add(new CmdInfoPick(new CmdInfo(name, Namespaces.UriNs.UriToNodeId("http://")), "Webサイト"));
            var picking = new CmdInfoPicking(picks.ToArray());
            AddCmd(picking, target);
        }

        public void AddCmd(CmdInfoPicking picking)
        {
            AddCmd(picking, addTarget);
        }

        public void AddCmd(CmdInfoPicking picking, CmdFolder target)
        {
            if (picking == null) throw new ArgumentNullException("picking");
            if (target == null) throw new ArgumentNullException("target");

            // Every add path ends here. Unlike EditCmd, nothing tracks these windows, so repeated
            // adds open separate windows.
            var window = new CmdAddWindow(this, picking, target);
            window.Activate();
        }

        public void AddCmdFolder(CmdFolder target)
        {
            var window = new CmdFolderAddWindow(target);
            window.Show();
        }

        [NodeMethod(NodeMethodModes.None, CmdName_ShowCmdList)]
        public void ShowCmdList(INode node)
        {
            // A node that is not a CmdFolder, including null, passes a null folder to
            // CmdListWindow.
            var folder = node as CmdFolder;
            var window = new CmdListWindow(program, folder);
            window.Show();
        }

        [NodeMethod(NodeMethodModes.None, CmdName_ShowCmdList)]
        public void ShowCmdList()
        {
            // Passes null, so CmdListWindow gets no folder.
            ShowCmdList(null);
        }
    }
}
