/*
 * Converts between the WPF key and modifier types and the Win32 virtual-key and MOD flag types,
 * and reads the live modifier state through GetAsyncKeyState. Key conversions go through
 * KeyInterop, and each modifier flag maps one-to-one onto its counterpart.
 */
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace O2Handler.Windows.Native
{
	public static class KeyUtility
	{
		public static ModifierKeys GetAsyncModifierKeys()
		{
			var modifiers = ModifierKeys.None;
			// GetAsyncKeyState sets the high bit while the key is down, which makes the short
			// negative, so a value below zero means the key is held at this moment.
			if (GetAsyncKeyState(VK_Int.SHIFT) < 0)
				modifiers |= ModifierKeys.Shift;
			if (GetAsyncKeyState(VK_Int.CONTROL) < 0)
				modifiers |= ModifierKeys.Control;
			if (GetAsyncKeyState(VK_Int.MENU) < 0)
				modifiers |= ModifierKeys.Alt;
			// Pressing either Windows key counts as the single Windows modifier.
			if (GetAsyncKeyState(VK_Int.LWIN) < 0 || GetAsyncKeyState(VK_Int.RWIN) < 0)
				modifiers |= ModifierKeys.Windows;
			return modifiers;
		}

		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(VK_Int vKey);

		public static Key ToKey(VK_Int vkCode)
		{
			return KeyInterop.KeyFromVirtualKey((int)vkCode);
		}

		public static VK_Int ToVK(Key key)
		{
			// The int returned by KeyInterop is cast straight to VK_Int with no range check.
			return (VK_Int)KeyInterop.VirtualKeyFromKey(key);
		}

		public static MOD ToMOD(ModifierKeys modifiers)
		{
			var result = MOD.NONE;
			if ((modifiers & ModifierKeys.Control) != ModifierKeys.None)
				result |= MOD.CONTROL;
			if ((modifiers & ModifierKeys.Shift) != ModifierKeys.None)
				result |= MOD.SHIFT;
			if ((modifiers & ModifierKeys.Alt) != ModifierKeys.None)
				result |= MOD.ALT;
			if ((modifiers & ModifierKeys.Windows) != ModifierKeys.None)
				result |= MOD.WIN;
			return result;
		}

		public static ModifierKeys ToModifierKeys(MOD modifiers)
		{
			var result = ModifierKeys.None;
			if ((modifiers & MOD.CONTROL) != MOD.NONE)
				result |= ModifierKeys.Control;
			if ((modifiers & MOD.SHIFT) != MOD.NONE)
				result |= ModifierKeys.Shift;
			if ((modifiers & MOD.ALT) != MOD.NONE)
				result |= ModifierKeys.Alt;
			if ((modifiers & MOD.WIN) != MOD.NONE)
				result |= ModifierKeys.Windows;
			return result;
		}
	}
}
