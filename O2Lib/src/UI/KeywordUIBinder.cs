/*
 * Links a text box to OpCmdLineTabsLogic in both directions. Logic events push the keyword and
 * caret into the box, and box edits and selection changes flow back into the logic. Bind checks
 * its arguments and returns the private generic Binder. Each key press goes first to CmdKeyDown
 * subscribers; only when none sets Handled does ProcessCmdKey map it to tab, selection or
 * list-focus actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrozenLib;
using FrozenLib.Threading;
using FrozenLib.Model.UIModel;
using O2Lib.Components;

namespace O2Lib.UI {
	public abstract class KeywordUIBinder : IDisposable {
		/// <summary>
		/// Backing delegate for CmdKeyDown. It lives in the base class so the nested Binder can
		/// raise it.
		/// </summary>
		private KeySetEventHandler cmdKeyDown;
		public abstract void Dispose();
		public abstract bool CanMultiSelect { get; set; }

		public static KeywordUIBinder Bind<TUITabs, TOpCmdLine>(TextBox textBox, OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic)
			where TUITabs : UITabs<TOpCmdLine>
			where TOpCmdLine : OpCmdLine<CmdLine>, IUITab
		{
			if (textBox == null) throw new ArgumentNullException("textBox");
			if (logic == null) throw new ArgumentNullException("logic");
			return new Binder<TUITabs, TOpCmdLine>(textBox, logic);
		}

		public event KeySetEventHandler CmdKeyDown { add { cmdKeyDown += value; }		remove { cmdKeyDown -= value; } }

		protected KeywordUIBinder() {
		}

		private class Binder<TUITabs, TOpCmdLine> : KeywordUIBinder
			where TUITabs : UITabs<TOpCmdLine>
			where TOpCmdLine : OpCmdLine<CmdLine>, IUITab {

			OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic;
			TextBox textBox;
			Window window;
			bool canMultiSelect = false;

			public Binder(TextBox textBox, OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic) {
				this.textBox = textBox;
				this.logic = logic;
				this.window = Window.GetWindow(textBox);

				// Attach
				logic.KeywordChanged += logic_KeywordChanged;
				logic.CaretChanged += logic_CaretChanged;
				logic.OpCmdLineChanged += logic_OpCmdLineChanged;

				textBox.TextChanged += textBox_TextChanged;
				textBox.SelectionChanged += textBox_SelectionChanged;
				textBox.PreviewKeyDown += textBox_PreviewKeyDown;
			}

			public override void Dispose() {
				// logic is cleared at the end, so a second Dispose returns here without detaching
				// twice.
				if (logic == null) return;

				// Dettach
				logic.KeywordChanged -= logic_KeywordChanged;
				logic.CaretChanged -= logic_CaretChanged;
				logic.OpCmdLineChanged -= logic_OpCmdLineChanged;

				textBox.TextChanged -= textBox_TextChanged;
				textBox.SelectionChanged -= textBox_SelectionChanged;
				textBox.PreviewKeyDown -= textBox_PreviewKeyDown;
				logic = null;
			}

			public override bool CanMultiSelect {
				get { return canMultiSelect; }
				set { canMultiSelect = value; }
			}

			void logic_KeywordChanged(object sender, EventArgs e) {
				// Assigning Text raises TextChanged, which calls SetKeyword back; the comparison
				// skips that round trip when the text already matches.
				if (textBox.Text != logic.Keyword) textBox.Text = logic.Keyword;
				O2TextBoxUtility.SetCaret(textBox, logic.Caret);
			}

			void logic_CaretChanged(object sender, EventArgs e) {
				O2TextBoxUtility.SetCaret(textBox, logic.Caret);
			}

			void logic_OpCmdLineChanged(object sender, EventArgs e) {
				// Forces the current input method off whenever the command line changes.
				System.Windows.Input.InputMethod.Current.ImeState = InputMethodState.Off;
			}

			void textBox_TextChanged(object sender, TextChangedEventArgs e) {
				logic.SetKeyword(textBox.Text, O2TextBoxUtility.GetCaret(textBox), true);
			}

			void textBox_SelectionChanged(object sender, RoutedEventArgs e) {
				logic.Selection = O2TextBoxUtility.GetCaret(textBox).Selection;
			}

			void textBox_PreviewKeyDown(object sender, KeyEventArgs e) {
				// Plain keys going to an active IME are left for composition and never reach
				// CmdKeyDown or ProcessCmdKey. With a modifier held, or with the IME off,
				// FromKeyEventArgs resolves ImeProcessed to the real key.
				if (e.Key == Key.ImeProcessed &&
					e.KeyboardDevice.Modifiers == ModifierKeys.None &&
					InputMethod.Current.ImeState != InputMethodState.Off)
				{
					return;
				} else {
					var args = new KeySetEventArgs(KeySet.FromKeyEventArgs(e));
					if (cmdKeyDown != null) cmdKeyDown(this, args);
					// A subscriber that sets Handled stops the built-in mapping below.
					e.Handled = args.Handled;

					if (!e.Handled) {
						e.Handled = ProcessCmdKey(args.Key);
					}
				}
			}

			private bool ProcessCmdKey(KeySet key) {
				// Modifiers must match exactly. Ctrl+PageDown/PageUp switch tabs, Ctrl+A selects
				// all only in multi-select mode, Shift+Backspace goes to the parent, Tab opens a
				// new tab, and Space enters the target when allowed. Cases not handled fall
				// through to the arrow switch.
				switch (key.ModifierKeys) {
					case ModifierKeys.Control:
						switch (key.Key) {
							case Key.Next:
								logic.UITabs.ActivateNextTab();
								return true;

							case Key.Prior:
								logic.UITabs.ActivatePrevTab();
								return true;

							case Key.A:
								if (canMultiSelect) {
									logic.ListUI.SelectAll();
									return true;
								}
								break;

						}
						break;

					case ModifierKeys.Shift:
						switch (key.Key) {
							case Key.Back:
								logic.DoUpToParent();
								return true;

						}
						break;

					case ModifierKeys.None:
						switch (key.Key) {
							case Key.Tab:
								logic.UITabs.ActivateNewTab();
								return true;

							case Key.Space:
								if (logic.Target != null && logic.CanEnter) {
									logic.DoEnter();
									return true;
								}
								break;

						}
						break;

				}

				// Up and Down are taken under any modifiers; the modifiers only choose the
				// focus-move flag.
				switch (key.Key) {

					case Key.Down:
						logic.ListUI.FocusDown(GetListUIFocusMoveFlag(key.ModifierKeys));
						return true;

					case Key.Up:
						logic.ListUI.FocusUp(GetListUIFocusMoveFlag(key.ModifierKeys));
						return true;

				}

				return false;
			}

			private ListUIFocusMoveFlag GetListUIFocusMoveFlag(ModifierKeys modifier) {
				// Without multi-select, Shift and Ctrl arrows act like plain arrows. With it,
				// Shift+Down gives Multiple, while Ctrl+Shift+Down gives None.
				if (!canMultiSelect) return ListUIFocusMoveFlag.None;

				switch (modifier) {
					case ModifierKeys.None: return ListUIFocusMoveFlag.None;
					case ModifierKeys.Shift: return ListUIFocusMoveFlag.Multiple;
					case ModifierKeys.Control: return ListUIFocusMoveFlag.Toggle;
					default: return ListUIFocusMoveFlag.None;
				}
			}

		}

	}

	/// <summary>
	/// CmdKeyDown subscribers set Handled to claim a key press.
	/// </summary>
	public class KeySetEventArgs : EventArgs {
		public KeySet Key;
		public bool Handled;
		public KeySetEventArgs(KeySet key) { this.Key = key; }
	}

	public delegate void KeySetEventHandler(object sender, KeySetEventArgs e);
}
