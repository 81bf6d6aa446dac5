/*
 * Follows the active tab of a UITabs collection and, inside that tab, its active part, and
 * re-raises their events as this object's own events. Whenever the tab or part changes, it moves
 * its handlers from the old object to the new one. Keyword, Caret, Target, Running and Limited
 * read through to the current tab or part and return empty, false or null when there is none.
 * DoEnter and DoUpToParent run the active part inside a record-mode scope, so SelectedItemsQueried
 * raised during the action writes history to CmdRecorder. Failures in those actions are reported
 * through Error instead of being thrown. Setting UITabs starts all of this, and Dispose undoes it
 * by setting UITabs to null.
 */
using System;
using FrozenLib;
using FrozenLib.Model.UIModel;
using O2Lib.Namespaces;

namespace O2Lib.Components
{
  public class OpCmdLineTabsLogic<TUITabs, TOpCmdLine> : IDisposable
    where TUITabs : UITabs<TOpCmdLine>
    where TOpCmdLine : OpCmdLine<CmdLine>, IUITab
  {
    


    // ===== デフォルトコンストラクタ =====

    public OpCmdLineTabsLogic(NodeResolver resolver)
    {
      // resolver is needed later, because TargetTitle resolves location names through it.
      if (resolver == null)
        throw new ArgumentNullException("resolver");
      this.resolver=resolver;
    }



    // ===== メソッド =====

    public virtual void Dispose()
    {
      UITabs=null;
    }



    // ===== プロパティ =====

    public NodeResolver Resolver
    {
      get { return resolver; }
    }
    private readonly NodeResolver resolver;



    // ===== OpCmdLine プロパティ =====

    public TUITabs UITabs
    {
      get { return uiTabs; }
      set
      {
        // Returning early on the same value stops the handlers from being added twice and stops
        // the change events from firing again.
        if (uiTabs==value)
          return;
        if (uiTabs!=null)
          uiTabs.ActiveTabChanged-=uiTabs_ActiveTabChanged;
        // The detach must come before uiTabs is replaced, because OpCmdLine reads the active tab
        // of the current uiTabs.
        DetachOpCmdLine(OpCmdLine);
        uiTabs=value;
        if (uiTabs!=null)
          uiTabs.ActiveTabChanged+=uiTabs_ActiveTabChanged;

        // This also runs when value is null, so listeners receive change events and the list is
        // cleared.
        AttachOpCmdLine();
      }
    }
    private TUITabs uiTabs=default(TUITabs);

    public TOpCmdLine OpCmdLine
    {
      get
      {
        if (uiTabs==null) return null;
        return uiTabs.ActiveTab;
      }
    }

    public event EventHandler OpCmdLineChanged;

    private void uiTabs_ActiveTabChanged(object sender, ValueChangedEventArgs<TOpCmdLine> args)
    {
      // OldValue is used because OpCmdLine already returns the new tab at this point.
      DetachOpCmdLine(args.OldValue);
      AttachOpCmdLine();

      // Selects the whole keyword of the new tab; for the keyword "abc" the range starts at 0 with
      // length 3.
      Caret=new Caret(new IntRange(0, Keyword.Length), true);
    }
    
    private void DetachOpCmdLine(TOpCmdLine old)
    {
      if (old==null)
        return;
      old.ActivePartChanged-=OpCmdLine_ActivePartChanged;
      old.KeywordChanged-=OpCmdLine_KeywordChanged;
      old.CaretChanged-=OpCmdLine_CaretChanged;
      old.SelectedItemsQueried-=OpCmdLine_SelectedItemsQueried;

      // The old tab's active part had its handlers added by AttachCmdLinePart, so they are removed
      // here as well.
      DetachCmdLinePart(old.ActivePart);
    }
    
    private void AttachOpCmdLine()
    {
      if (OpCmdLine!=null)
      {
        OpCmdLine.ActivePartChanged+=OpCmdLine_ActivePartChanged;
        OpCmdLine.KeywordChanged+=OpCmdLine_KeywordChanged;
        OpCmdLine.CaretChanged+=OpCmdLine_CaretChanged;
        OpCmdLine.SelectedItemsQueried+=OpCmdLine_SelectedItemsQueried;
      }

      if (OpCmdLineChanged!=null)
        OpCmdLineChanged(this, EventArgs.Empty);

      if (KeywordChanged!=null)
        KeywordChanged(this, EventArgs.Empty);

      AttachCmdLinePart();
    }
    
    void OpCmdLine_ActivePartChanged(object sender, ValueChangedEventArgs<CmdLine> args)
    {
      DetachCmdLinePart(args.OldValue);
      AttachCmdLinePart();
    }
    
    void OpCmdLine_KeywordChanged(object sender, EventArgs e)
    {
      if (KeywordChanged!=null)
        KeywordChanged(this, EventArgs.Empty);
    }
    
    void OpCmdLine_CaretChanged(object sender, EventArgs e)
    {
      if (CaretChanged!=null)
        CaretChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Nothing happens without a CmdRecorder. Invoke, set by DoEnter and DoUpToParent, records
    /// history; Remove unrecords it; None and any other value call UnsetAssociateKeyword instead.
    /// </summary>
    void OpCmdLine_SelectedItemsQueried(object sender, ValueEventArgs<CmdLine> args)
    {
      if (cmdRecorder==null) return;
      switch (cmdRecordMode)
      {
        case CmdRecordModes.Invoke:
          args.Value.RecordHistory(cmdRecorder);
          break;
        case CmdRecordModes.Remove:
          args.Value.UnrecordHistory(cmdRecorder);
          break;
        default:
          args.Value.UnsetAssociateKeyword();
          break;
      }
    }

    // ===== CmdLinePart プロパティ =====

    [NotifyProperty]
    public CmdLine CmdLinePart
    {
      get
      {
        if (OpCmdLine==null)
          return null;
        return OpCmdLine.ActivePart;
      }
    }

    public event EventHandler CmdLinePartChanged;

    private void DetachCmdLinePart(CmdLine old)
    {
      if (old==null)
        return;
      old.TargetChanged-=CmdLinePart_TargetChanged;
      old.RunningChanged-=CmdLinePart_RunningChanged;
      old.LimitedChanged-=CmdLinePart_LimitedChanged;
    }
    
    /// <summary>
    /// Every value that depends on the part may have changed, so all part-level events are raised
    /// together after attaching.
    /// </summary>
    private void AttachCmdLinePart()
    {
      if (CmdLinePart!=null)
      {
        CmdLinePart.TargetChanged+=CmdLinePart_TargetChanged;
        CmdLinePart.RunningChanged+=CmdLinePart_RunningChanged;
        CmdLinePart.LimitedChanged+=CmdLinePart_LimitedChanged;
      }

      if (CmdLinePartChanged!=null)
        CmdLinePartChanged(this, EventArgs.Empty);
      if (TargetChanged!=null)
        TargetChanged(this, EventArgs.Empty);
      if (RunningChanged!=null)
        RunningChanged(this, EventArgs.Empty);
      if (LimitedChanged!=null)
        LimitedChanged(this, EventArgs.Empty);

      // ListUI always returns the same listUI object; only its source is pointed at the new part's
      // list or cleared.
      if (CmdLinePart==null)
        listUI.ClearSource();
      else
        listUI.Source=CmdLinePart.ListUI;
    }

    private void CmdLinePart_TargetChanged(object sender, EventArgs e)
    {
      if (TargetChanged!=null)
        TargetChanged(this, EventArgs.Empty);
    }

    private void CmdLinePart_RunningChanged(object sender, EventArgs e)
    {
      if (RunningChanged!=null)
        RunningChanged(this, EventArgs.Empty);
    }

    private void CmdLinePart_LimitedChanged(object sender, EventArgs e)
    {
      if (LimitedChanged!=null)
        LimitedChanged(this, EventArgs.Empty);
    }



    // ===== Keyword プロパティ =====

    [NotifyProperty]
    public string Keyword
    {
      get
      {
        if (OpCmdLine==null)
          return string.Empty;
        return OpCmdLine.Keyword;
      }
    }

    /// <summary>
    /// Both overloads do nothing when no tab is active.
    /// </summary>
    public void SetKeyword(string keyword, Caret caret)
    {
      if (OpCmdLine==null)
        return;
      OpCmdLine.SetKeyword(keyword, caret);
    }
    public void SetKeyword(string keyword, Caret caret, bool useInputFix)
    {
      if (OpCmdLine==null)
        return;
      OpCmdLine.SetKeyword(keyword, caret, useInputFix);
    }

    public event EventHandler KeywordChanged;

    public string SelectedKeyword
    {
      get
      {
        IntRange sel=Caret.Selection;
        // For the keyword "hello" and a selection with index 1 and length 3, this returns "ell";
        // the selection must lie within Keyword.
        return Keyword.Substring(sel.Index, sel.Length);
      }
    }



    // ===== Caret プロパティ =====

    public Caret Caret
    {
      get
      {
        // When no tab is active, a new caret at 0 is returned and setting the caret is ignored.
        if (OpCmdLine==null)
          return new Caret(0);
        return OpCmdLine.Caret;
      }
      set
      {
        if (OpCmdLine==null)
          return;
        OpCmdLine.Caret=value;
      }
    }

    public event EventHandler CaretChanged;
    
    public IntRange Selection
    {
      get { return Caret.Selection; }
      set
      {
        // The caret direction depends on which end moved. Going from index 2 end 5 to index 2 end
        // 7 takes the first branch; going to index 0 end 5 takes the second. Any other change
        // keeps the current caret position through Caret.Create.
        if (Caret.Selection==value)
          return;
        if (Caret.Selection.Index==value.Index&&Caret.Selection.End!=value.End)
        {
          Caret=new Caret(value, true);
          return;
        }
        else if (Caret.Selection.Index!=value.Index&&Caret.Selection.End==value.End)
        {
          Caret=new Caret(value, false);
          return;
        }
        Caret=O2Lib.Caret.Create(value, Caret.Position);
      }
    }



    // ===== Target プロパティ =====

    [NotifyProperty]
    public INode Target
    {
      get
      {
        if (CmdLinePart==null)
          return null;
        return CmdLinePart.Target;
      }
      set
      {
        if (CmdLinePart==null)
          return;
        // Moves the active part to the node and keeps the part's current keyword; this is ignored
        // when there is no part.
        CmdLinePart.MoveTo(value, CmdLinePart.Keyword);
      }
    }

    public event EventHandler TargetChanged;

    public string TargetTitle
    {
      get
      {
        if (Target==null)
          return string.Empty;
        // Returns the location full name of Target, resolved through resolver.
        return NodeProperties.LocationFullName.Resolve(resolver, Target);
      }
    }
    
    public IListUI<FinderResult> ListUI
    {
      get { return listUI; }
    }
    /// <summary>
    /// Created once and never replaced, so consumers can hold on to it across tab and part changes.
    /// </summary>
    private readonly ListUIRef<FinderResult> listUI=new ListUIRef<FinderResult>();

    
    // ===== Running プロパティ =====

    [NotifyProperty]
    public bool Running
    {
      get
      {
        if (CmdLinePart==null)
          return false;
        return CmdLinePart.Running;
      }
    }

    public event EventHandler RunningChanged;
    
    
    // ===== Limited プロパティ =====

    [NotifyProperty]
    public bool Limited
    {
      get
      {
        if (CmdLinePart==null)
          return false;
        return CmdLinePart.Limited;
      }
    }

    public event EventHandler LimitedChanged;



    // ===== 一部制限されているプロパティ =====

    public bool CanEnter
    {
      get
      {
        // The part is used without a null check, so an active part is required. The result is true
        // when its keyword is empty or Target is not an input context.
        CmdLine part=CmdLinePart;
        if (part.Keyword.Length==0)
          return true;
        if (!NodeProperties.IsInputContext.GetValue(Target))
          return true;
        return false;
      }
    }



    // ===== SelectedItems メソッド =====

    public INode[] GetActivePartSelectedNodes()
    {
      // Throws InvalidOperationException when no part is active.
      if (CmdLinePart==null) throw new InvalidOperationException();
      // Uses the current timeout; by default (null) the wait has no time limit.
      return GetSelectedNodesOf(OpCmdLine.ActivePartIndex, new TimeLimit(timeout));
    }

    public INode GetAllPartsKeywordNode()
    {
      if (OpCmdLine==null) throw new InvalidOperationException();
      // Wraps the keyword of the whole command line; GetActivePartKeywordNode wraps only the
      // active part's keyword.
      return new InputTextNsNode(OpCmdLine.Keyword);
    }

    public INode GetActivePartKeywordNode()
    {
      if (CmdLinePart==null) throw new InvalidOperationException();
      return new InputTextNsNode(CmdLinePart.Keyword);
    }

    public INode GetSelectedKeywordNode()
    {
      // Wraps the text that is currently selected in Keyword.
      return new InputTextNsNode(SelectedKeyword);
    }

    public TimeSpan? Timeout
    {
      get { return timeout; }
      set { timeout=value; }
    }
    private TimeSpan? timeout;

    public ICmdRecorder CmdRecorder
    {
      get { return cmdRecorder; }
      set { cmdRecorder=value; }
    }
    private ICmdRecorder cmdRecorder=null;



    // ===== コマンドアクション メソッド =====

    public void DoEnter()
    {
      try
      {
        // This exception and any thrown by Enter are caught below and reported through Error, so
        // the caller never receives them.
        if (CmdLinePart==null)
          throw new Exception("コマンドラインが選択されていません。");
        
        // The active tab is moved to the top before the command runs.
        UITabs.ActiveTabMoveToTop();
        // The Invoke mode lasts only until the scope is disposed, and it is reset to None even
        // when Enter throws.
        using (CmdRecordModeScope(CmdRecordModes.Invoke))
        {
          CmdLinePart.Enter(new TimeLimit(timeout));
          // After entering, the caret selects the active part's keyword range.
          SelectActivePartKeyword();
        }
      }
      catch (Exception e)
      {
        RaiseErrorEvent(e);
      }
    }
    
    public void DoUpToParent()
    {
      try
      {
        if (CmdLinePart==null)
          throw new Exception("コマンドラインが選択されていません。");
        
        UITabs.ActiveTabMoveToTop();
        using (CmdRecordModeScope(CmdRecordModes.Invoke))
          CmdLinePart.UpToParent();
      }
      catch (Exception e)
      {
        RaiseErrorEvent(e);
      }
    }

    public void SelectActivePartKeyword()
    {
      if (CmdLinePart==null) return;
      // Selects the active part's keyword range, as computed by GetKeywordRange.
      Caret=new Caret(OpCmdLine.GetKeywordRange(OpCmdLine.ActivePartIndex), true);
    }
    
    public void SelectAllKeyword()
    {
      if (OpCmdLine==null) return;
      // Selects the whole keyword and keeps the current caret position.
      Caret=O2Lib.Caret.Create(new IntRange(0, Keyword.Length), Caret.Position);
    }



    // ===== ヘルパメソッド =====

    protected INode[] GetSelectedNodesOf(int part, TimeLimit limit)
    {
      // Gets the part's selected results within the time limit and returns their nodes in the same
      // order and count.
      FinderResult[] results=OpCmdLine.Parts[part].GetSelectedItems(limit);
      INode[] nodes=new INode[results.Length];
      for (int n=0; n<nodes.Length; n++)
        nodes[n]=results[n].Node;
      return nodes;
    }
    
    // ===== エラー通知 =====

    public event MessageEventHandler Error;

    public void RaiseErrorEvent(string message)
    {
      if (Error!=null)
        Error(this, new MessageEventArgs(message));
    }

    public void RaiseErrorEvent(Exception e)
    {
      RaiseErrorEvent(e.Message);
    }

    /// <summary>
    /// This overload has the MessageEventHandler signature, so it can be attached to another
    /// component's error event to pass its message on.
    /// </summary>
    protected void RaiseErrorEvent(object sender, MessageEventArgs args)
    {
      RaiseErrorEvent(args.Message);
    }


    // ==== ヒストリー記録モード管理 =====
    protected IDisposable CmdRecordModeScope(CmdRecordModes mode)
    {
      // None leaves the mode unchanged. For any other mode, disposing the scope resets the mode to
      // None rather than to the previous value, so an inner scope does not restore an outer one.
      if (mode==CmdRecordModes.None)
        return Disposable.Empty;
      cmdRecordMode=mode;
      return new Disposable(delegate() { cmdRecordMode=CmdRecordModes.None; });
    }
    protected CmdRecordModes cmdRecordMode=CmdRecordModes.None;
  }
}
