/*
 * Turns the state of a multi-part command line into argument arrays for node methods, and runs
 * commands against it. DoExecute resolves a verb node, builds arguments with GetArguments for the
 * chosen ArgumentsModes, then resolves and invokes the Open method and reselects keyword text.
 * Before the invoke, SetMethodEventHandlers opens an update on each affected part. It picks those
 * parts through ToSelectedNodesParts and ToTargetNodeParts, so removed nodes drop out of lists in
 * place and parts that gain nodes reload when the method finishes. The Cmd methods, registered by
 * name, change the active part's finder, sort order or position, and each first moves the active
 * tab to the top.
 */
namespace O2Lib.Components
{
    using FrozenLib;
    using FrozenLib.Threading;
    using O2Lib.NodeSelectors;
    using O2Lib.Namespaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #region BindOpCmdLineTabsLogic

    public class BindOpCmdLineTabsLogic : OpCmdLineTabsLogic<BindOpCmdLineTabs, BindOpCmdLine> 
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above the CmdId fields
        /// that call CreateSubId on it, or they would see its default value; the CmdName constants
        /// they use are compile-time values and need no ordering.
        /// </summary>
        public static NodeId NodeId = ApplicationNode.RootNodeId.CreateSubId("CmdLine");
        public const string NodeName = "CmdLine";    
        public static readonly NodeId CmdId_SortByNew = NodeId.CreateSubId(CmdName_SortByNew);
        public static readonly NodeId CmdId_SortByOld = NodeId.CreateSubId(CmdName_SortByOld);
        public static readonly NodeId CmdId_SelectGroup = NodeId.CreateSubId(CmdName_SelectGroup);
        public static readonly NodeId CmdId_OnlyFullMatch = NodeId.CreateSubId(CmdName_OnlyFullMatch);
        public static readonly NodeId CmdId_Reload = NodeId.CreateSubId(CmdName_Reload);
        public static readonly NodeId CmdId_ForceDeepFind = NodeId.CreateSubId(CmdName_ForceDeepFind);
        public static readonly NodeId CmdId_EnterToInputBindNs = NodeId.CreateSubId(CmdName_EnterToInputBindNs);
        public static readonly NodeId CmdId_Enter = NodeId.CreateSubId(CmdName_Enter);
        public static readonly NodeId CmdId_MoveBack = NodeId.CreateSubId(CmdName_MoveBack);
        public static readonly NodeId CmdId_MoveForward = NodeId.CreateSubId(CmdName_MoveForward);

        public const string CmdName_SortByNew = "SortByNew";
        public const string CmdName_SortByOld = "SortByOld";
        public const string CmdName_SelectGroup = "SelectGroup";
        public const string CmdName_OnlyFullMatch = "OnlyFullMatch";
        public const string CmdName_Reload = "Reload";
        public const string CmdName_ForceDeepFind = "ForceDeepFind";
        public const string CmdName_EnterToInputBindNs = "EnterToInputBindNs";
        public const string CmdName_Enter = "Enter";
        public const string CmdName_MoveBack = "MoveBack";
        public const string CmdName_MoveForward = "MoveForward";

        #region Constructor

        public BindOpCmdLineTabsLogic(NodeResolver resolver)
            : base(resolver) 
        {
        }

        #endregion

        #region パート一覧

        /// <summary>
        /// Returns one array per part in relocated order, each holding that part's selected nodes;
        /// the same TimeLimit instance, built once from Timeout, is passed to every part's lookup.
        /// </summary>
        public INode[][] GetAllPartSelectedNodes()
        {
            if (OpCmdLine == null) throw new InvalidOperationException();

            var limit = new TimeLimit(Timeout);
            var nodes = new List<INode[]>(OpCmdLine.Parts.Count);
            foreach (var index in OpCmdLine.GetRelocatedParts())
            {
                nodes.Add(GetSelectedNodesOf(index, limit));
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Packs the whole line into three groups: every part's Target, the relocated position of
        /// the active part as text, and the active part's selected nodes. For example, if the
        /// active part sits at relocated position 1, nodes[1] holds one text node reading "1".
        /// </summary>
        public INode[][] GetOpCmdLineNodes()
        {
            if (OpCmdLine == null) throw new InvalidOperationException();

            // nodes[0] is sized by Parts.Count and filled through the counter n, so it expects
            // GetRelocatedParts to yield one index per part.
            INode[][] nodes = new INode[3][];
            nodes[0] = new INode[OpCmdLine.Parts.Count];
            nodes[1] = new INode[1];
            int n = 0;
            // nodes[0] holds every part's Target in relocated order.
            foreach (var index in OpCmdLine.GetRelocatedParts())
            {
                nodes[0][n] = OpCmdLine.Parts[index].Target;
                n++;
            }
            nodes[1][0] = new InputTextNsNode(OpCmdLine.ToRelocatedIndex(OpCmdLine.ActivePartIndex).ToString());
            nodes[2] = GetActivePartSelectedNodes();
            return nodes;
        }

        #endregion

        #region 次パート開始

        /// <summary>
        /// Maps relocated position 0 back to its index in Parts and reads that part's selected
        /// nodes under a fresh TimeLimit.
        /// </summary>
        public INode[] GetFirstPartSelectedNodes()
        {
            if (OpCmdLine == null) throw new InvalidOperationException();

            return GetSelectedNodesOf(OpCmdLine.FromRelocatedIndex(0), new TimeLimit(Timeout));
        }

        #endregion

        #region 次パートキーワード

        // 次パートキーワード
        public INode GetNextPartsKeywordNode()
        {
            if (OpCmdLine == null) throw new InvalidOperationException();

            // Joins the keywords of all parts except the one at relocated position 0, in Parts
            // order. GetOp(i) follows a keyword, except after the last part and after the part
            // just before the skipped one. With three parts and index 0 skipped, the text is
            // keyword 1, GetOp(1), keyword 2. With index 1 skipped, it is keyword 0 followed
            // directly by keyword 2.
            var sb = new System.Text.StringBuilder();
            int activePartIndex = OpCmdLine.FromRelocatedIndex(0);
            for (int i = 0; i < OpCmdLine.Parts.Count; i++)
            {
                if (i != activePartIndex)
                {
                    sb.Append(OpCmdLine.Parts[i].Keyword);
                    if (i != activePartIndex - 1 && i != OpCmdLine.Parts.Count - 1)
                    {
                        sb.Append(OpCmdLine.GetOp(i));
                    }
                }
            }
            return new InputTextNsNode(sb.ToString());
        }

        #endregion

        // nodeIds を、コマンドの引数群 args へ変換する
        public INode[][] GetArguments(ArgumentsModes mode)
        {
            // Each mode gives an outer array of argument groups, and the Target modes throw when
            // no Target is set. ToSelectedNodesParts and ToTargetNodeParts mirror these cases, so
            // a mode added or changed here must be changed there too, or update handlers attach to
            // the wrong parts.
            switch (mode)
            {
                case ArgumentsModes.None:
                    return new INode[0][];

                case ArgumentsModes.AllPartsNodes:
                    return GetAllPartSelectedNodes();

                case ArgumentsModes.OpCmdLine:
                    return GetOpCmdLineNodes();

                case ArgumentsModes.ActivePartNodes:
                    return new INode[][] { GetActivePartSelectedNodes() };

                case ArgumentsModes.Target:
                    if (Target == null) throw new InvalidOperationException();
                    return new INode[][] { new INode[] { Target } };

                case ArgumentsModes.TargetAndKeyword:
                    if (Target == null) throw new InvalidOperationException();
                    return new INode[][] { new INode[] { Target }, new INode[] { GetActivePartKeywordNode() } };

                case ArgumentsModes.TargetAndNodes:
                    if (Target == null) throw new InvalidOperationException();
                    return new INode[][] { new INode[] { Target }, GetActivePartSelectedNodes() };

                case ArgumentsModes.AllPartsKeyword:
                    return new INode[][] { new INode[] { GetAllPartsKeywordNode() } };

                case ArgumentsModes.ActivePartKeyword:
                    return new INode[][] { new INode[] { GetActivePartKeywordNode() } };

                case ArgumentsModes.SelectedKeyword:
                    return new INode[][] { new INode[] { GetSelectedKeywordNode() } };

                // A non-empty Selection sends its keyword, otherwise the active part's nodes are
                // sent; both part-mapping methods branch on the same test.
                case ArgumentsModes.SelectedKeywordOrActivePartNodes:
                    if (Selection.Length != 0)
                        goto case ArgumentsModes.SelectedKeyword;
                    goto case ArgumentsModes.ActivePartNodes;

                // Pairs the nodes selected in the relocated-first part with the joined keywords of
                // all the other parts.
                case ArgumentsModes.FirstPartAndKeyword:
                    return new INode[][] { GetFirstPartSelectedNodes(), new INode[] { GetNextPartsKeywordNode() } };

                default:
                    throw new ArithmeticException("mode");
            }
        }

        /// <summary>
        /// Lists the parts whose selected nodes become arguments under the given mode;
        /// SetMethodEventHandlers watches these for removals so removed nodes leave their lists.
        /// Modes whose arguments carry no selected nodes give an empty list.
        /// </summary>
        private IEnumerable<CmdLine> ToSelectedNodesParts(ArgumentsModes mode)
        {
            switch (mode)
            {
                default:
                    throw new ArithmeticException("mode");
                case ArgumentsModes.None:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.AllPartsNodes:
                    return OpCmdLine.Parts;

                case ArgumentsModes.OpCmdLine:
                    return OpCmdLine.Parts;

                case ArgumentsModes.ActivePartNodes:
                    return new[] { OpCmdLine.ActivePart };

                case ArgumentsModes.Target:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.TargetAndKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.TargetAndNodes:
                    return new[] { OpCmdLine.ActivePart };

                case ArgumentsModes.AllPartsKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.ActivePartKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.SelectedKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                // Selection is read again here, so the case matches GetArguments only while
                // Selection is unchanged; DoExecute calls both one after the other.
                case ArgumentsModes.SelectedKeywordOrActivePartNodes:
                    if (Selection.Length != 0)
                        goto case ArgumentsModes.None;
                    goto case ArgumentsModes.ActivePartNodes;

                case ArgumentsModes.FirstPartAndKeyword:
                    // The part at relocated position 0, as GetFirstPartSelectedNodes uses.
                    return new[] { OpCmdLine.Parts[OpCmdLine.FromRelocatedIndex(0)] };
            }            
        }

        /// <summary>
        /// Lists the parts whose Target goes into the arguments, so that nodes created under them
        /// can trigger a reload: every part for OpCmdLine, the active part for the three Target
        /// modes, and none for any other mode.
        /// </summary>
        private IEnumerable<CmdLine> ToTargetNodeParts(ArgumentsModes mode)
        {
            switch (mode)
            {
                default:
                    throw new ArithmeticException("mode");

                case ArgumentsModes.None:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.AllPartsNodes:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.OpCmdLine:
                    return OpCmdLine.Parts;

                case ArgumentsModes.ActivePartNodes:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.Target:
                    return new[] { OpCmdLine.ActivePart };

                case ArgumentsModes.TargetAndKeyword:
                    return new[] { OpCmdLine.ActivePart };

                case ArgumentsModes.TargetAndNodes:
                    return new[] { OpCmdLine.ActivePart };

                case ArgumentsModes.AllPartsKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.ActivePartKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.SelectedKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

                case ArgumentsModes.SelectedKeywordOrActivePartNodes:
                    if (Selection.Length != 0)
                        goto case ArgumentsModes.None;
                    goto case ArgumentsModes.ActivePartNodes;

                case ArgumentsModes.FirstPartAndKeyword:
                    return FrozenLib.Collections.EmptyList<CmdLine>.Default;

           }
        }

        #region コマンド
        
        #region Cmd_SortByNew        
        /// <summary>
        /// Sorts newest first by swapping the arguments of DateTime.Compare on LastModified, and
        /// reloads the part only when its target's FolderLevel is at most UnderFolderMax1.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_SortByNew)]
        public void Cmd_SortByNew()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.TemporaryFinder = SortFinder.CreateByProperty(CmdLinePart.CurrentFinder, NodeProperties.LastModified, (l, r) => DateTime.Compare(r, l));
            if (CmdLinePart.Target.FolderLevel <= FolderLevels.UnderFolderMax1)
            {
                CmdLinePart.Reload();
            }
        }
        #endregion

        #region Cmd_SortByOld
        /// <summary>
        /// Sorts oldest first with the natural DateTime.Compare order; unlike Cmd_SortByNew, it
        /// never calls Reload.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_SortByOld)]
        public void Cmd_SortByOld()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.TemporaryFinder = SortFinder.CreateByProperty(CmdLinePart.CurrentFinder, NodeProperties.LastModified, (l, r) => DateTime.Compare(l, r));
        }
        #endregion

        #region Cmd_EnumSelectedGroup
        /// <summary>
        /// Keeps only nodes that share a group with any of the given nodes: the groups are
        /// collected into a set, nodes without a group are ignored, and nothing changes if no group
        /// was found.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_SelectGroup)]
        public void Cmd_EnumSelectedGroup(INode[] nodes)
        {
            UITabs.ActiveTabMoveToTop();
            var groups = new HashSet<object>();
            foreach (var node in nodes)
            {
                var group = NodeProperties.Group.GetValue(node);
                // Nodes without a group are skipped; the others still give their groups.
                if (group == null) continue;
                groups.Add(group);
            }
            if (groups.Count == 0) return;

            var finder = Filter.Create(
                CmdLinePart.CurrentFinder,
                node =>
                {
                    var group = NodeProperties.Group.GetValue(node);
                    return group != null && groups.Contains(group);
                });
            // Keyword is cleared before TemporaryFinder is set. Where assigning a keyword discards
            // the temporary finder, as FinderClient.Keyword does, the reverse order would drop the
            // new filter.
            CmdLinePart.Keyword = string.Empty;
            CmdLinePart.TemporaryFinder = finder;
            CmdLinePart.ListUI.SelectAll();
        }
        #endregion

        #region Cmd_OnlyFullMatch

        /// <summary>
        /// The full-match finder stays in effect until Reload sets TemporaryFinder back to null.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_OnlyFullMatch)]
        public void Cmd_OnlyFullMatch()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.TemporaryFinder = FullMatchNodeSelector.GetFinder(Resolver);
        }

        #endregion

        #region 再読み込み
        /// <summary>
        /// Clearing TemporaryFinder first returns the part to its regular finder, so this also
        /// undoes any sort, group filter, full-match or deep-find command.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_Reload)]
        public void Reload()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.TemporaryFinder = null;
            CmdLinePart.Reload();
        }
        #endregion

        #region Cmd_ForceDeepFind
        /// <summary>
        /// Sets ContinueAtFoundOnCurrent on a clone of each DeepFinder that Apply visits, and
        /// finders of other types map to null. If Apply yields null, the command throws
        /// InvalidOperationException and leaves the finder as it was.
        /// </summary>
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_ForceDeepFind)]
        public void Cmd_ForceDeepFind()
        {
            UITabs.ActiveTabMoveToTop();
            var finder = CmdLinePart.CurrentFinder.Apply(i =>
            {
                var d = i as DeepFinder;
                if (d == null) return null;
                d = d.Clone();
                // Config is read into a local, changed and written back, which keeps the change
                // even if Config is a value type.
                var config = d.Config;
                config.ContinueAtFoundOnCurrent = true;
                d.Config = config;
                return d;
            });
            if (finder == null) throw new InvalidOperationException("現在の検索方法には適用できません。");
            CmdLinePart.TemporaryFinder = finder;
        }
        #endregion

        #region 強さB
        // 強さB

        #region Cmd_EnterToInputBindNs
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_EnterToInputBindNs)]
        public void EnterToInputBindNs(INode node)
        {
            // Wraps the node in an InputBindNsNode bound to the resolver and moves the active part
            // to it.
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.MoveTo(new InputBindNsNode(Resolver, node));
        }
        #endregion

        #region Cmd_Enter
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_Enter)]
        public void Enter(INode node)
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.EnterTo(node);
            // After the part changes, the new active part's keyword is selected, as MoveBack and
            // MoveForward also do.
            SelectActivePartKeyword();
        }
        #endregion

        #region Cmd_MoveBack
        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_MoveBack)]
        public void MoveBack()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.MoveBack();
            SelectActivePartKeyword();
        }
        #endregion

        #region Cmd_MoveForward

        [NodeMethod(NodeMethodModes.SyncMethod, CmdName_MoveForward)]
        public void MoveForward()
        {
            UITabs.ActiveTabMoveToTop();
            CmdLinePart.MoveForward();
            SelectActivePartKeyword();
        }

        #endregion

        #endregion

        #endregion

        #region メインコマンド実行ルーチン

        /// <summary>
        /// Every exception goes to RaiseErrorEvent instead of the caller, including a missing verb
        /// node or an unresolvable method. Handlers are attached before Invoke, so events raised
        /// during the call are caught. Afterwards, active-part modes select its keyword, all-part
        /// modes select all keywords, and other modes leave the selection alone.
        /// </summary>
        public void DoExecute(NodeId verb, ArgumentsModes arguments, CmdRecordModes cmdRecordMode)
        {
            try
            {
                var node = Resolver.GetNodeById(verb);
                if (node == null) throw new Exception("動詞ノードが存在しません。");
                using (CmdRecordModeScope(cmdRecordMode))
                {                    
                    // The active tab comes to the top only when arguments are read from the
                    // command line; None leaves the tabs as they are.
                    if (arguments != ArgumentsModes.None)
                    {
                        UITabs.ActiveTabMoveToTop();
                    }

                    var nodeArguments = GetArguments(arguments);
                    var method = Resolver.ResolveMethod(node, NodeMethods.Open, nodeArguments);
                    if (method == null) throw new Exception("実行できません。");
                    SetMethodEventHandlers(method, arguments);
                    method.Invoke();

                    switch (arguments)
                    {
                        case ArgumentsModes.ActivePartNodes:
                        case ArgumentsModes.TargetAndKeyword:
                        case ArgumentsModes.TargetAndNodes:
                        case ArgumentsModes.ActivePartKeyword:
                            SelectActivePartKeyword();
                            break;
                        case ArgumentsModes.AllPartsNodes:
                        case ArgumentsModes.AllPartsKeyword:
                            SelectAllKeyword();
                            break;
                    }    
                }
            }
            catch (Exception ex)
            { 
                RaiseErrorEvent(ex);
            }
        }

        /// <summary>
        /// Forwards the method's errors and opens one update per affected part. If the method may
        /// remove nodes, each part from ToSelectedNodesParts drops removed targets in place and
        /// ends its update without a reload. If it may create nodes, each part from
        /// ToTargetNodeParts ends with a reload only when at least one Create event arrived.
        /// </summary>
        private void SetMethodEventHandlers(INodeMethod method, ArgumentsModes arguments)
        {
            method.Error += RaiseErrorEvent;
            if ((method.ModifyModes & NodeModifyModes.Remove) != 0)
            {
                foreach (var cmdLine in ToSelectedNodesParts(arguments))
                {
                    var update = cmdLine.BeginUpdate(true);
                    method.NodeModified += (sender, e) =>
                    {
                        if (e.ModifyMode == NodeModifyModes.Remove)
                        {
                            if (e.Target != null)
                            {
                                update.Remove(e.Target);
                            }
                        }
                    };
                    method.Finished += (sender, e) => update.EndUpdate(false);
                }
            }
            if ((method.ModifyModes & NodeModifyModes.Create) != 0)
            {
                foreach (var cmdLine in ToTargetNodeParts(arguments))
                {
                    // update and isUpdated are declared inside the loop, so each handler pair
                    // captures its own part's update and flag rather than the last one's.
                    var isUpdated = false;
                    var update = cmdLine.BeginUpdate(true);
                    method.NodeModified += (sender, e) =>
                    {
                        if (e.ModifyMode == NodeModifyModes.Create)
                        {
                            isUpdated = true;
                        }
                    };
                    method.Finished += (sender, e) => update.EndUpdate(isUpdated);
                }
            }
        }

        #endregion
    }

    #endregion    
}
