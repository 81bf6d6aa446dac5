/*
 * Turns global hotkeys into key-command executions. On construction it registers the key of every
 * command whose trigger is global, then keeps those registrations in step with commands added to
 * or removed from the command set. A pressed hotkey runs DoExecute against the given logic with a
 * trigger built from the pressed key set. Dispose detaches from the command set and disposes the
 * hotkeys.
 */
using System;
using System.Collections.Generic;
using O2Lib.Components;
using O2Lib.Win32;

namespace O2Handler.Components.KeyCommands
{
	public class KeyCommandDispatcher : IDisposable
	{
		readonly IKeyCommands keyCommands;
		readonly BindOpCmdLineTabsLogic logic;
		readonly Hotkeys hotkeys;

		public KeyCommandDispatcher(
			BindOpCmdLineTabsLogic logic,
			IKeyCommands keyCommands)
		{
			if (logic == null) {
				throw new ArgumentNullException("logic");
			}
			if (keyCommands == null) {
				throw new ArgumentNullException("keyCommands");
			}

			this.keyCommands = keyCommands;
			this.logic = logic;
			hotkeys = new Hotkeys();
			hotkeys.HotkeyPressed += hotkeys_HotkeyPressed;

			keyCommands.CommandAdded += keyCommands_CommandAdded;
			keyCommands.CommandRemoved += keyCommands_CommandRemoved;

			// Registers commands already present at construction; later ones arrive through
			// CommandAdded, subscribed just above.
			foreach (KeyCommand i in KeyCommands.Commands) {
				KeyTrigger t = i.Trigger;
				if (t.IsGlobal) {
					hotkeys.Add(i.Trigger.Key);
				}
			}
		}

		#region Properties

		public IKeyCommands KeyCommands
		{
			get
			{
				return keyCommands;
			}
		}

		#endregion

		#region Event Handlers

		void keyCommands_CommandAdded(object sender, FrozenLib.ValueEventArgs<KeyCommand> e)
		{
			KeyTrigger trigger = e.Value.Trigger;
			if (trigger.IsGlobal) {
				hotkeys.Add(trigger.Key);
			}
		}

		void keyCommands_CommandRemoved(object sender, FrozenLib.ValueEventArgs<KeyCommand> e)
		{
			KeyTrigger trigger = e.Value.Trigger;
			if (trigger.IsGlobal) {
				hotkeys.Remove(trigger.Key);
			}
		}

		void hotkeys_HotkeyPressed(object sender, FrozenLib.ValueEventArgs<O2Lib.UI.KeySet> e)
		{
			keyCommands.DoExecute(logic, new KeyTrigger(e.Value, true));
		}

		#endregion

		#region IDisposable メンバ

		/// <summary>
		/// Detaches from keyCommands and disposes the hotkeys, which ends global key capture.
		/// </summary>
		public void Dispose()
		{
			keyCommands.CommandAdded -= keyCommands_CommandAdded;
			keyCommands.CommandRemoved -= keyCommands_CommandRemoved;
			hotkeys.Dispose();
		}

		#endregion
	}
}
