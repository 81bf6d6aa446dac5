/*
 * Merges an ordered list of key-command sets into one command set. Lookups and execution walk the
 * layers in list order. Inserting a layer into Items raises CommandAdded for each of its current
 * commands and starts relaying its own add and remove events. Removing a layer raises
 * CommandRemoved for each of its commands and stops the relay. Subscribers therefore see one
 * stream of changes, whichever layer it comes from.
 */
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Handler.Components.KeyCommands
{
	public class LayeredKeyCommands : IKeyCommands
	{
		private readonly NotifyList<IKeyCommands> items = new NotifyList<IKeyCommands>();
		public LayeredKeyCommands()
		{
			// The helper turns inserts and removals on the list into ItemInserted and ItemRemove
			// events, which keep the per-layer subscriptions in step with the list.
			var helper = new NotifyListHelper<IKeyCommands>(this.items);
			helper.ItemInserted += new ListItemEventHandler<IKeyCommands>(helper_ItemInserted);
			helper.ItemRemove += new ListItemEventHandler<IKeyCommands>(helper_ItemRemove);
		}

		public IEnumerable<KeyCommand> Commands
		{
			get
			{
				// Yields every command of the first layer, then every command of the next, so
				// duplicates across layers are all returned.
				foreach (var cmds in items)
					foreach (var cmd in cmds.Commands)
						yield return cmd;
			}
		}

		private event ValueEventHandler<KeyCommand> commandAdded;
		public event ValueEventHandler<KeyCommand> CommandAdded
		{
			add { commandAdded += value; }
			remove { commandAdded -= value; }
		}

		private event ValueEventHandler<KeyCommand> commandRemoved;
		public event ValueEventHandler<KeyCommand> CommandRemoved
		{
			add { commandRemoved += value; }
			remove { commandRemoved -= value; }
		}

		public bool DoExecute(O2Lib.Components.BindOpCmdLineTabsLogic logic, KeyTrigger trigger)
		{
			// The first layer whose DoExecute returns true handles the trigger, and later layers
			// are not asked. A layer placed earlier in Items therefore overrides later ones for
			// the same trigger.
			foreach (var item in items)
				if (item.DoExecute(logic, trigger))
					return true;
			return false;
		}

		public INotifyList<IKeyCommands> Items { get { return this.items; } }

		private void helper_ItemInserted(object sender, ListItemEventArgs<IKeyCommands> args)
		{
			// Each existing command of the new layer is announced individually before its own
			// events are subscribed.
			if (this.commandAdded != null)
				foreach (var cmd in args.Value.Commands)
					this.commandAdded(this, new ValueEventArgs<KeyCommand>(cmd));
			args.Value.CommandAdded += new ValueEventHandler<KeyCommand>(Value_CommandAdded);
			args.Value.CommandRemoved += new ValueEventHandler<KeyCommand>(Value_CommandRemoved);
		}
		private void helper_ItemRemove(object sender, ListItemEventArgs<IKeyCommands> args)
		{
			if (this.commandRemoved != null)
				foreach (var cmd in args.Value.Commands)
					this.commandRemoved(this, new ValueEventArgs<KeyCommand>(cmd));
			// A fresh delegate to the same method compares equal, so this detaches the handler
			// attached on insert.
			args.Value.CommandAdded -= new ValueEventHandler<KeyCommand>(Value_CommandAdded);
			args.Value.CommandRemoved -= new ValueEventHandler<KeyCommand>(Value_CommandRemoved);
		}

		/// <summary>
		/// Re-raises a layer's event with this object as sender, so subscribers never see the inner
		/// layer.
		/// </summary>
		private void Value_CommandAdded(object sender, ValueEventArgs<KeyCommand> e)
		{
			if (this.commandAdded != null)
				this.commandAdded(this, e);
		}

		private void Value_CommandRemoved(object sender, ValueEventArgs<KeyCommand> e)
		{
			if (this.commandRemoved != null)
				this.commandRemoved(this, e);
		}

	}
}
