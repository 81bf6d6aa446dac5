using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using FrozenLib;
using O2Handler.Windows.Native;
using O2Lib.UI;

namespace O2Lib.Win32
{
	/// <summary>
	/// System-wide hot keys of the creating thread: each key set added is registered with
	/// RegisterHotKey, and its WM_HOTKEY, read from the thread's WPF message loop, raises
	/// HotkeyPressed. Create, use and dispose it on that UI thread.
	/// </summary>
	public class Hotkeys : IDisposable
	{
		const int WM_HOTKEY = 0x0312;

		/// <summary>
		/// The same key may be added by several commands; it stays registered until the last one
		/// is removed.
		/// </summary>
		class Entry
		{
			public int Id;
			public int Count;
		}

		readonly Dictionary<KeySet, Entry> entries = new Dictionary<KeySet, Entry>();
		int lastId;

		public Hotkeys()
		{
			ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
		}

		public event ValueEventHandler<KeySet> HotkeyPressed;

		/// <summary>
		/// A key that another program already holds is not registered; a warning is logged.
		/// </summary>
		public void Add(KeySet key)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry))
			{
				entry.Count++;
				return;
			}

			entry = new Entry { Id = ++lastId, Count = 1 };
			var vk = (uint)KeyUtility.ToVK(key.Key);
			var mod = (uint)KeyUtility.ToMOD(key.ModifierKeys);
			if (!RegisterHotKey(IntPtr.Zero, entry.Id, mod, vk))
			{
				Logger.Warning(new Win32Exception(Marshal.GetLastWin32Error(), "Hot key " + key + " could not be registered."));
				entry.Id = 0;
			}
			entries.Add(key, entry);
		}

		public void Remove(KeySet key)
		{
			Entry entry;
			if (!entries.TryGetValue(key, out entry)) return;
			if (--entry.Count > 0) return;

			entries.Remove(key);
			if (entry.Id != 0) UnregisterHotKey(IntPtr.Zero, entry.Id);
		}

		public void Dispose()
		{
			ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
			foreach (var entry in entries.Values)
			{
				if (entry.Id != 0) UnregisterHotKey(IntPtr.Zero, entry.Id);
			}
			entries.Clear();
		}

		void OnThreadFilterMessage(ref MSG msg, ref bool handled)
		{
			// Thread hot keys come with no window handle and the hot key id in wParam.
			if (handled || msg.message != WM_HOTKEY || msg.hwnd != IntPtr.Zero) return;

			var id = msg.wParam.ToInt32();
			foreach (var pair in entries)
			{
				if (pair.Value.Id != id) continue;

				handled = true;
				var handler = HotkeyPressed;
				if (handler != null) handler(this, new ValueEventArgs<KeySet>(pair.Key));
				return;
			}
		}

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool UnregisterHotKey(IntPtr hWnd, int id);
	}
}
