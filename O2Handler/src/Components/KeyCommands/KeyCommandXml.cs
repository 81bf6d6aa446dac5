/*
 * Describes a key binding as a plain record and holds the built-in table of them. Each record
 * pairs a trigger (a key combination plus a global flag) with the node id of the verb to run, a
 * flags value naming which inputs are passed as arguments, and a recording mode. The public fields
 * and the parameterless constructor let a record be filled in field by field. The other two
 * constructors build a complete record in one call, and the shorter one leaves recording off.
 */
using System.Windows.Input;
using FrozenLib;
using O2Lib;
using O2Lib.UI;
using O2Lib.Components;
using static O2Lib.NodeMethods;
using O2Handler.LocalFileSystem;

namespace O2Handler.Components.KeyCommands
{
    /// <summary>
    /// Deep-cloneable record for one binding; the class has no logic beyond its constructors and
    /// the System table.
    /// </summary>
    public class KeyCommandXml : DeepCloneable<KeyCommandXml>
    {
        /// <summary>
        /// Leaves Trigger and Verb null and both mode fields at their enums' zero values until a
        /// caller sets them.
        /// </summary>
        public KeyCommandXml() { }

        /// <summary>
        /// Convenience form for bindings that are not recorded: it forwards CmdRecordModes.Dont,
        /// which every System entry except the first uses.
        /// </summary>
        public KeyCommandXml(KeySet key, bool isGlobal, NodeIdXml verb, ArgumentsModes argumentsMode) :
            this(key, isGlobal, verb, argumentsMode, CmdRecordModes.Dont) { }

        /// <summary>
        /// Full form: the key and the global flag are wrapped together into a new KeyTrigger, and
        /// the remaining values are stored as given.
        /// </summary>
        public KeyCommandXml(KeySet key, bool isGlobal, NodeIdXml verb, ArgumentsModes argumentsMode, CmdRecordModes cmdRecordMode)
        {
            this.Trigger = new KeyTrigger(key, isGlobal);
            this.Verb = verb;
            this.ArgumentsMode = argumentsMode;
            this.CmdRecordMode = cmdRecordMode;
        }

        /// <summary>
        /// Key combination and whether it applies globally, built from the constructor's first two
        /// arguments.
        /// </summary>
        public KeyTrigger Trigger;
        /// <summary>
        /// Node id of the command or method to invoke, in its XML form; each System entry converts
        /// its id with ToXml.
        /// </summary>
        public NodeIdXml Verb;
        /// <summary>
        /// Flags saying where the arguments come from. Values combine with |, as in Subject |
        /// ClipboardText for the copy binding.
        /// </summary>
        public ArgumentsModes ArgumentsMode;
        /// <summary>
        /// Whether running the command is recorded; this is Dont unless the five-argument
        /// constructor is used.
        /// </summary>
        public CmdRecordModes CmdRecordMode;

        /// <summary>
        /// Built-in bindings. Every entry is local (isGlobal is false), and only Shift+Alt+Delete
        /// records its command. Some verbs have more than one key: Paste is bound to both
        /// Ctrl+Shift+V and Shift+Insert, and CreateSubNode to both Ctrl+N and Ctrl+M. Most verbs
        /// are named command or method ids. Ctrl+Enter's verb is instead a node id made from a
        /// LocalFileExecuteInfo, which is built from two bindable strings, a program path and an
        /// argument template whose braced tokens are placeholders. One base key can appear with
        /// different modifiers, for example F4 alone for ShowProperty and Ctrl+Shift+F4 for Exit.
        /// </summary>
        public static readonly KeyCommandXml[] System =
            new KeyCommandXml[]{
                new KeyCommandXml(
                    new KeySet(Key.Delete, ModifierKeys.Shift | ModifierKeys.Alt),
                    false,
                    Delete.MethodNsNodeId.ToXml(),
                    ArgumentsModes.Selection,
                    CmdRecordModes.Record
                ),
                new KeyCommandXml(
                    new KeySet(Key.F4, ModifierKeys.None),
                    false,
                    NodeMethods_O2HandlerCore.ShowProperty.MethodNsNodeId.ToXml(),
                    ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.Insert, ModifierKeys.Control),
                    false,
                    CmdDBLogic.CmdId_AddCmd.ToXml(),
                    ArgumentsModes.Subject
                ),
                new KeyCommandXml(
                    new KeySet(Key.Insert, ModifierKeys.Control | ModifierKeys.Shift),
                    false,
                    CmdDBLogic.CmdId_AddCmdsFromClipboard.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.T, ModifierKeys.Control),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_SortByNew.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.T, ModifierKeys.Control | ModifierKeys.Shift),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_SortByOld.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.G, ModifierKeys.Control),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_SelectGroup.ToXml(),
                    ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.W, ModifierKeys.Control),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_ForceDeepFind.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.W, ModifierKeys.Control | ModifierKeys.Shift),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_OnlyFullMatch.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.F5, ModifierKeys.None),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_Reload.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.C, ModifierKeys.Control),
                    false,
                    DataObjectExporters.CmdId_CopyToClipboard.ToXml(),
                    ArgumentsModes.Subject | ArgumentsModes.ClipboardText
                ),
                new KeyCommandXml(
                    new KeySet(Key.V, ModifierKeys.Control | ModifierKeys.Shift),
                    false,
                    Paste.MethodNsNodeId.ToXml(),
                    ArgumentsModes.Subject | ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.Insert, ModifierKeys.Shift),
                    false,
                    Paste.MethodNsNodeId.ToXml(),
                    ArgumentsModes.Subject | ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.D, ModifierKeys.Control),
                    false,
                    CreateSubFolder.MethodNsNodeId.ToXml(),
                    ArgumentsModes.InputText
                ),
                new KeyCommandXml(
                    new KeySet(Key.N, ModifierKeys.Control),
                    false,
                    CreateSubNode.MethodNsNodeId.ToXml(),
                    ArgumentsModes.InputText
                ),
                new KeyCommandXml(
                    new KeySet(Key.M, ModifierKeys.Control),
                    false,
                    CreateSubNode.MethodNsNodeId.ToXml(),
                    ArgumentsModes.InputText
                ),
                new KeyCommandXml(
                    new KeySet(Key.Enter, ModifierKeys.Shift),
                    false,
                    BuildinMethods.CmdId_OpenFolder.ToXml(),
                    ArgumentsModes.Subject | ArgumentsModes.InputText
                ),
                new KeyCommandXml(
                    new KeySet(Key.Enter, ModifierKeys.Control),
                    false,
                    LocalFileExecuteInfo.FromBindableStrings("{$:O2ResourceFolder}\\DialogHandler.{$:Architecture}.exe", "\"{1:FilePath}\"").ToNodeId().ToXml(),
                    ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.F4, ModifierKeys.Control | ModifierKeys.Shift),
                    false,
                    Program.CmdId_Exit.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.Space, ModifierKeys.Control),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_EnterToInputBindNs.ToXml(),
                    ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.Down, ModifierKeys.Alt),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_Enter.ToXml(),
                    ArgumentsModes.Selection
                ),
                new KeyCommandXml(
                    new KeySet(Key.I, ModifierKeys.Control),
                    false,
                    O2Lib.NodeMethods.Open.MethodNsNodeId.ToXml(),
                    ArgumentsModes.Selection | ArgumentsModes.ClipboardText
                ),
                new KeyCommandXml(
                    new KeySet(Key.F8, ModifierKeys.None),
                    false,
                    Program.CmdId_ShowConfigWindow.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.Left, ModifierKeys.Alt),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_MoveBack.ToXml(),
                    ArgumentsModes.Nothing
                ),
                new KeyCommandXml(
                    new KeySet(Key.Right, ModifierKeys.Alt),
                    false,
                    BindOpCmdLineTabsLogic.CmdId_MoveForward.ToXml(),
                    ArgumentsModes.Nothing
                ),
            };
    }
}
