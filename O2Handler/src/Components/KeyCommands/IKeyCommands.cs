/*
 * Declares a set of key commands that reports additions and removals through events and runs
 * commands for a key trigger against the tabs logic.
 */
using System.Collections.Generic;
using FrozenLib;
using O2Lib;
using O2Lib.Components;
using M = O2Handler.Windows.Native.KeyUtility;
using FrozenLib.Threading;
using System.Windows;

namespace O2Handler.Components.KeyCommands
{
	public interface IKeyCommands
	{
		event ValueEventHandler<KeyCommand> CommandAdded;
		event ValueEventHandler<KeyCommand> CommandRemoved;

		IEnumerable<KeyCommand> Commands { get; }
		bool DoExecute(O2Lib.Components.BindOpCmdLineTabsLogic logic, KeyTrigger trigger);
	}
}
