/*
 * Value types for keyboard shortcut bindings. A KeyTrigger is a KeySet plus a flag for whether it
 * is global. A KeyExecute names the verb as a NodeId along with its arguments mode and record
 * mode, and a KeyCommand joins one trigger to one execute. KeyCommandOfVerb holds a trigger and
 * the two modes without any verb.
 */
using System;
using O2Lib;
using O2Lib.UI;
using O2Lib.Components;
using FrozenLib;

namespace O2Handler.Components.KeyCommands {
	/// <summary>
	/// Pairs a key trigger with what it runs; ToXml stores the verb, arguments mode and record mode.
	/// </summary>
	public struct KeyCommand {
		private KeyExecute execute;
		private KeyTrigger trigger;

		public KeyTrigger Trigger { get { return trigger; } set { trigger = value; } }
		public KeyExecute Execute { get { return execute; } set { execute = value; } }
		public KeyCommand(KeyTrigger trigger, KeyExecute execute) {
			this.trigger = trigger;
			this.execute = execute;
		}
		/// <summary>
		/// The trigger is copied as a whole value, but the verb goes through NodeId.ToXml. The
		/// modes are read out of Execute, so the XML form is flat rather than nested.
		/// </summary>
		public KeyCommandXml ToXml() {
			return new KeyCommandXml { Trigger = Trigger, Verb = Execute.Verb.ToXml(), ArgumentsMode = Execute.ArgumentsMode, CmdRecordMode = Execute.CmdRecordMode };
		}
	}
	/// <summary>
	/// Triggers sort first by isGlobal and then by key. bool.CompareTo orders false before true, so
	/// every non-global trigger sorts before any global one, whatever its key.
	/// </summary>
	public struct KeyTrigger : IComparable<KeyTrigger> {
		private KeySet key;
		private bool isGlobal;

		public KeyTrigger(KeySet key, bool isGlobal) {
			this.key = key;
			this.isGlobal = isGlobal;
		}
		public KeySet Key {
			get { return key; }
			set { key = value; }
		}
		public bool IsGlobal {
			get { return isGlobal; }
			set { isGlobal = value; }
		}
		public override string ToString() {
			// The " [Global]" suffix is added only for global triggers, so two triggers with the
			// same key still print differently.
			return string.Format("{0}{1}", key, isGlobal ? " [Global]" : "");
		}
		public int CompareTo(KeyTrigger other) {
			int result = isGlobal.CompareTo(other.isGlobal);
			if (result != 0) return result;
			return key.CompareTo(other.key);
		}
	}
	public struct KeyExecute {
		private NodeId verb;
		private ArgumentsModes argumentsMode;
		private CmdRecordModes cmdRecordMode;

		public NodeId Verb { get { return verb; } set { verb = value; } }
		public ArgumentsModes ArgumentsMode {
			get { return argumentsMode; }
			set { argumentsMode = value; }
		}
		public CmdRecordModes CmdRecordMode {
			get { return cmdRecordMode; }
			set { cmdRecordMode = value; }
		}
		public KeyExecute(NodeId verb, ArgumentsModes argumentsMode, CmdRecordModes cmdRecordMode) {
			this.verb = verb;
			this.argumentsMode = argumentsMode;
			this.cmdRecordMode = cmdRecordMode;
		}
	}
	/// <summary>
	/// Same trigger and modes as a KeyCommand, but with no verb field.
	/// </summary>
	public struct KeyCommandOfVerb {
		private KeyTrigger trigger;
		private ArgumentsModes argumentsMode;
		private CmdRecordModes cmdRecordMode;

		public KeyTrigger Trigger {
			get { return trigger; }
			set { trigger = value; }
		}
		public ArgumentsModes ArgumentsMode {
			get { return argumentsMode; }
			set { argumentsMode = value; }
		}
		public CmdRecordModes CmdRecordMode {
			get { return cmdRecordMode; }
			set { cmdRecordMode = value; }
		}
		public KeyCommandOfVerb(KeyTrigger trigger, ArgumentsModes argumentsMode, CmdRecordModes cmdRecordMode) {
			this.trigger = trigger;
			this.argumentsMode = argumentsMode;
			this.cmdRecordMode = cmdRecordMode;
		}
	}
}
