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
    }

    public enum CmdRecordModes
    {
        None,
        Invoke,

        Enter,
        Remove,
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
