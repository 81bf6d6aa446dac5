/*
 * Command-line UI logic that adds key handling. Plain Enter runs Open on the current line; every
 * other key, including Enter with modifiers, goes to the configured key commands.
 */
using System;
using System.Windows.Input;
using O2Handler.Components.KeyCommands;
using O2Lib;
using O2Lib.Components;
using O2Lib.UI;

namespace O2Handler.Components
{
	public class CmdLineUILogic : BindOpCmdLineTabsLogic, IDisposable
	{
		private KeyCommandDispatcher keyDispatcher;

		public CmdLineUILogic(NodeResolver resolver, IKeyCommands keyCommands) : base(resolver)
		{
			keyDispatcher = new KeyCommandDispatcher(this, keyCommands);
		}

		public override void Dispose()
		{
			// The dispatcher is disposed before the base logic it was built around.
			keyDispatcher.Dispose();
			base.Dispose();
		}

		public bool OnKeyDown(KeySet key)
		{
			switch (key.Key)
			{
				 // Enter
				case Key.Return:
					if (key.ModifierKeys == ModifierKeys.None)
					{
						DoExecute(NodeMethods.Open.MethodNsNodeId, ArgumentsModes.AppendOrOpen, CmdRecordModes.Save);
						return true;
					}
					break;
			}
			// The result tells the caller whether any key command handled the key.
			return keyDispatcher.KeyCommands.DoExecute(this, new KeyTrigger(key, false));
		}
	}
}
