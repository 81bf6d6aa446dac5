/*
 * Keeps a table of key bindings, mapping each key trigger to one execution record made of a verb,
 * an arguments mode and a command record mode. Bindings are loaded from XML records, replaced per
 * verb by Update, and read back as commands or XML records. Every change goes through Add, Remove
 * or Clear, which raise CommandAdded or CommandRemoved once per binding gained or lost. DoExecute
 * looks up a trigger and passes the bound record to the given logic object.
 */
using FrozenLib;
using O2Lib;
using O2Lib.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O2Handler.Components.KeyCommands
{
    public class KeyCommandsDB : IKeyCommands
    {
        /// <summary>
        /// Holds one record per trigger; Add replaces rather than duplicates, so a trigger never
        /// runs two commands.
        /// </summary>
        readonly Dictionary<KeyTrigger, KeyExecute> commands = new Dictionary<KeyTrigger, KeyExecute>();

        public KeyCommandsDB() { }

        public KeyCommandsDB(IEnumerable<KeyCommandXml> cmds)
        {
            CommandsXml = cmds;
        }

        /// <summary>
        /// The getter converts lazily as it is enumerated. The setter clears first, so afterwards
        /// only the given records are bound, and a later record with the same trigger replaces an
        /// earlier one.
        /// </summary>
        public IEnumerable<KeyCommandXml> CommandsXml
        {
            get
            {
                foreach (var cmd in Commands)
                {
                    yield return cmd.ToXml();
                }
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                Clear();

                foreach (var cmd in value)
                {
                    Add(cmd.Trigger, new KeyExecute(cmd.Verb.ToNodeId(), cmd.ArgumentsMode, cmd.CmdRecordMode));
                }
            }
        }

        /// <summary>
        /// A lazy view over the live dictionary. Changing bindings while enumerating it makes the
        /// dictionary enumerator throw, which is why Clear and Update copy what they need first.
        /// </summary>
        public IEnumerable<KeyCommand> Commands
        {
            get
            {
                foreach (var kv in commands)
                {
                    yield return new KeyCommand(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// Because this is an iterator, the null check runs when enumeration starts, not at the
        /// call.
        /// </summary>
        public IEnumerable<KeyCommandOfVerb> GetCommandsByVerb(NodeId verb)
        {
            if (verb == null)
            {
                throw new ArgumentNullException("verb");
            }

            foreach (var cmd in Commands)
            {
                if (cmd.Execute.Verb == verb)
                {
                    yield return new KeyCommandOfVerb(cmd.Trigger, cmd.Execute.ArgumentsMode, cmd.Execute.CmdRecordMode);
                }
            }
        }
        public KeyCommand? GetCommandByTrigger(KeyTrigger trigger)
        {
            KeyExecute execute;
            if (commands.TryGetValue(trigger, out execute))
            {
                return new KeyCommand(trigger, execute);
            }
            return null;
        }

        public void Update(NodeId verb, IEnumerable<KeyCommandOfVerb> items)
        {
            if (verb == null)
            {
                throw new ArgumentNullException("verb");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // まず、現在存在しているIDを退避中に拾う
            var removes = new List<KeyTrigger>();
            // Triggers are collected before any removal, because calling Remove during this
            // enumeration would change the dictionary under it. Example: the verb holds Ctrl+1 and
            // Ctrl+2, and items holds Ctrl+2 and Ctrl+3. Both old triggers are removed, then
            // Ctrl+2 and Ctrl+3 are added; if Ctrl+3 belonged to another verb, Add takes it from
            // that verb.
            foreach (var item in GetCommandsByVerb(verb))
            {
                removes.Add(item.Trigger);
            }

            // 現在存在しているIDを削除
            foreach (var remove in removes)
            {
                Remove(remove);
            }

            // 新しい項目を追加
            foreach (var item in items)
            {
                Add(item.Trigger, new KeyExecute(verb, item.ArgumentsMode, item.CmdRecordMode));
            }
        }

        public void Load(IEnumerable<KeyCommandXml> cmds)
        {
            Clear();

            foreach (var cmd in cmds)
            {
                Add(cmd.Trigger, new KeyExecute(cmd.Verb.ToNodeId(), cmd.ArgumentsMode, cmd.CmdRecordMode));
            }
        }

        /// <summary>
        /// Returns false when there is no logic or the trigger is unbound; otherwise it forwards
        /// the verb and both modes and returns true.
        /// </summary>
        public bool DoExecute(BindOpCmdLineTabsLogic logic, KeyTrigger trigger)
        {
            if (logic == null)
            {
                return false;
            }

            var cmd = GetCommandByTrigger(trigger);
            if (cmd == null)
            {
                return false;
            }

            logic.DoExecute(cmd.Value.Execute.Verb, cmd.Value.Execute.ArgumentsMode, cmd.Value.Execute.CmdRecordMode);
            return true;
        }

        public event ValueEventHandler<KeyCommand> CommandAdded;
        public event ValueEventHandler<KeyCommand> CommandRemoved;

        public void Clear()
        {
            // The snapshot is taken before clearing so the removal events can still report each
            // lost binding; they fire only after the table is already empty.
            var commands = Commands.ToArray();
            this.commands.Clear();

            if (CommandRemoved != null)
            {
                foreach (var command in commands)
                {
                    CommandRemoved(this, new ValueEventArgs<KeyCommand>(command));
                }
            }
        }

        void Remove(KeyTrigger trigger)
        {
            KeyExecute execute;
            if (commands.TryGetValue(trigger, out execute))
            {
                commands.Remove(trigger);

                if (CommandRemoved != null)
                {
                    CommandRemoved(this, new ValueEventArgs<KeyCommand>(new KeyCommand(trigger, execute)));
                }
            }
        }

        public void Add(KeyTrigger trigger, KeyExecute execute)
        {
            // Removing first lets Add rebind a trigger, since Dictionary.Add would throw on an
            // existing key; listeners then see the old binding removed before the new one is
            // added.
            Remove(trigger);

            commands.Add(trigger, execute);

            if (CommandAdded != null)
            {
                CommandAdded(this, new ValueEventArgs<KeyCommand>(new KeyCommand(trigger, execute)));
            }
        }

    }
}
