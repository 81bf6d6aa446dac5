using FrozenLib.Collections;
using O2Lib.Components;
using System;

using O2Lib;

namespace O2Lib.Components
{
    /// <summary>
    /// Controls whether the command line accepts input, including a mode limited to selection.
    /// </summary>
    public enum CmdLineActivity
    {
        Active,
        ActiveOnlySelection,
        Inactive,
    }

    /// <summary>
    /// Decides what a command receives, whether nodes, keyword text, the target, or the command
    /// line itself.
    /// </summary>
    public enum ArgumentsModes
    {
        None,
        AllPartsNodes,
        ActivePartNodes,
        Target,
        TargetAndKeyword,
        TargetAndNodes,


        AllPartsKeyword,
        ActivePartKeyword,

        SelectedKeyword,
        SelectedKeywordOrActivePartNodes,
        FirstPartAndKeyword,
        OpCmdLine,

        // Other names for the values above (same value, same meaning). The key-command table
        // combines Nothing, Subject, Selection, InputText and ClipboardText with |, so those
        // carry the bits that give the mode meant: Subject | Selection = Target,
        // Subject | InputText = TargetAndNodes, Subject | ClipboardText =
        // SelectedKeywordOrActivePartNodes, Selection | ClipboardText = FirstPartAndKeyword.
        Nothing = None,
        Default = None,
        Subject = AllPartsNodes,
        Selection = ActivePartNodes,
        InputText = TargetAndKeyword,
        ClipboardText = SelectedKeyword,
        AppendOrOpen = AllPartsNodes,
        Reference = ActivePartNodes,
        HitList = AllPartsNodes,
        PerfectHitList = ActivePartNodes,
        Targets = Target,
        TargetsWithAll = TargetAndKeyword,
        TargetsWithPerfect = TargetAndNodes,
        AllKeywords = AllPartsKeyword,
        Keywords = ActivePartKeyword,
        SelectedKeywordIfNotExistsPerfectHitList = SelectedKeywordOrActivePartNodes,
        FirstKeywordWithOthers = FirstPartAndKeyword,
        Begin = OpCmdLine,
    }

    public enum CmdRecordModes
    {
        None,
        Invoke,

        Enter,
        Remove,

        // Other names for the values above (same value, same meaning).
        Dont = None,
        NonRecord = None,
        Default = None,
        Record = Invoke,
        Save = Invoke,
        Execute = Invoke,
    }

    /// <summary>
    /// Record and Unrecord take the same arguments, so an entry can be removed using the values it
    /// was recorded with.
    /// </summary>
    public interface ICmdRecorder
    {
        void Record(INode target, string keyword, FinderResult[] results);
        void Unrecord(INode target, string keyword, FinderResult[] results);
    }

    public interface IUITab : IDisposable
    {
        bool IsActive { get; set; }
    }

    public interface IFinderClientUpdate
    {
        void Remove(INode node);
        /// <summary>
        /// Ends a batch of Remove calls. The reload flag asks for a full refresh.
        /// </summary>
        void EndUpdate(bool reload);
    }
}
