/*
 * Converts between a TextBox selection and a Caret whose Selection holds start index and length.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using FrozenLib;

namespace O2Lib.UI {
	public static class O2TextBoxUtility {

		#region SetCaret

		public static void SetCaret(TextBox control, Caret caret) {
			IntRange range = caret.Selection;
			// An unchanged selection skips Select, and the SelectionChanged it would raise, for
			// example after a plain keystroke.
			if (control.SelectionStart == range.Index && control.SelectionLength == range.Length) return;	// e.g. キーを入力しただけで
			control.Select(range.Index, range.Length);
	}

		public static Caret GetCaret(TextBox control) {
			return new Caret(new IntRange(control.SelectionStart, control.SelectionLength), true);
		}

		#endregion
	}
}
