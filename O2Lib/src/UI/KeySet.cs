/*
 * Value type pairing a WPF Key with ModifierKeys to identify a key combination. FromKeyEventArgs
 * resolves the real key behind System and ImeProcessed presses, and adds the Windows modifier when
 * either Win key is down. Equality, hashing and ordering all use both fields.
 */
using System;
using System.Windows.Input;
using FrozenLib;

namespace O2Lib.UI {
	public struct KeySet : IEquatable<KeySet>, IComparable<KeySet> {
		private Key key;
		private ModifierKeys modifierKeys;
		public Key Key { get { return key; } set { key = value; } }
		public ModifierKeys ModifierKeys { get { return modifierKeys; } set { modifierKeys = value; } }

		public KeySet(Key key, ModifierKeys modifierKeys) {
			this.key = key;
			this.modifierKeys = modifierKeys;
		}

		public static KeySet FromKeyEventArgs(KeyEventArgs e) {
			Key key = e.Key;
			// With Alt held, WPF reports Key.System and puts the actual key in SystemKey.
			if (key == Key.System) key = e.SystemKey;
			if (key == Key.ImeProcessed) key = e.ImeProcessedKey;

			ModifierKeys modifierKeys = e.KeyboardDevice.Modifiers;
			bool winKeyDown = ((Keyboard.GetKeyStates(Key.LWin) | Keyboard.GetKeyStates(Key.RWin)) & KeyStates.Down) != 0;
			if (winKeyDown) modifierKeys |= ModifierKeys.Windows;
			return new KeySet(key, modifierKeys);
		}

		public override string ToString() {
			var sb = new System.Text.StringBuilder();
			// Flags formatting gives, for example, "Control, Shift + A"; with no modifiers the
			// result is just "A".
			if (modifierKeys != ModifierKeys.None) sb.Append(modifierKeys + " + ");
			sb.Append(key);
			return sb.ToString();
		}

		#region IEquatable<KeySet> メンバ

		public bool Equals(KeySet other) {
			return key == other.key && modifierKeys == other.modifierKeys;
		}

		public override bool Equals(object obj) {
			return BasicUtility.EqualsImpl(this, obj);
		}

		public override int GetHashCode() {
			// XOR of both hashes. Equal KeySets always hash alike, which is all that Equals
			// requires.
			return key.GetHashCode() ^ modifierKeys.GetHashCode();
		}

		public static bool operator ==(KeySet l, KeySet r) {
			return l.Equals(r);
		}

		public static bool operator !=(KeySet l, KeySet r) {
			return !(l == r);
		}

		#endregion

		#region IComparable<KeySet> メンバ

		/// <summary>
		/// Orders by modifiers first and then by key, so combinations sharing modifiers sort
		/// together. The result is 0 exactly when Equals is true.
		/// </summary>
		public int CompareTo(KeySet other) {
			int r;

			r = modifierKeys.CompareTo(other.modifierKeys);
			if (r != 0) return r;

			r = key.CompareTo(other.key);
			if (r != 0) return r;

			return 0;
		}

		#endregion
	}
}
