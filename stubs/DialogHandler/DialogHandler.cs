// Stand-in for DialogHandler.<architecture>.exe, the maker's helper program that O2Handler starts
// from res\ on Ctrl+Enter (the system key table): written from that caller. Windows only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace DialogHandler
{
	/// <summary>
	/// Hands the path in its one argument to the file dialog the user was working in before
	/// O2Handler came up: the nearest visible common file dialog below O2Handler's windows in the
	/// Z-order is brought to the front, gets the path in its file-name box and is confirmed. With
	/// no such dialog nothing changes.
	/// </summary>
	static class Program
	{
		const int IDOK = 1;
		const int cmb13 = 0x047C;
		const int edt1 = 0x0480;
		const int WM_SETTEXT = 0x000C;
		const int WM_COMMAND = 0x0111;

		static void Main(string[] args)
		{
			if (args.Length != 1) return;
			IntPtr fileName;
			var dialog = FindFileDialog(out fileName);
			if (dialog == IntPtr.Zero) return;
			// Brought to the front first: once the path is confirmed the dialog may close, and its
			// owner then takes the activation.
			SetForegroundWindow(dialog);
			SendMessage(fileName, WM_SETTEXT, IntPtr.Zero, args[0]);
			PostMessage(dialog, WM_COMMAND, (IntPtr)IDOK, GetDlgItem(dialog, IDOK));
		}

		/// <summary>
		/// The first visible file dialog of another program below a window of O2Handler's, from
		/// the top of the Z-order, and its file-name box.
		/// </summary>
		static IntPtr FindFileDialog(out IntPtr fileName)
		{
			var launchers = new HashSet<int>();
			foreach (var process in Process.GetProcessesByName("O2Handler")) launchers.Add(process.Id);
			bool isBelow = false;
			IntPtr found = IntPtr.Zero, box = IntPtr.Zero;
			EnumWindows((window, lParam) =>
			{
				int processId;
				GetWindowThreadProcessId(window, out processId);
				if (launchers.Contains(processId)) isBelow = true;
				else if (isBelow && IsWindowVisible(window) && ClassName(window) == "#32770")
				{
					box = FindFileNameBox(window);
					if (box != IntPtr.Zero) found = window;
				}
				return found == IntPtr.Zero;
			}, IntPtr.Zero);
			fileName = box;
			return found;
		}

		/// <summary>
		/// The edit box of a common file dialog's file-name field (cmb13, or edt1 in the old
		/// style), or zero when the dialog has none.
		/// </summary>
		static IntPtr FindFileNameBox(IntPtr dialog)
		{
			var field = FindDescendant(dialog, window => GetDlgCtrlID(window) == cmb13 || GetDlgCtrlID(window) == edt1);
			if (field == IntPtr.Zero || ClassName(field) == "Edit") return field;
			return FindDescendant(field, window => ClassName(window) == "Edit");
		}

		static IntPtr FindDescendant(IntPtr parent, Func<IntPtr, bool> match)
		{
			IntPtr found = IntPtr.Zero;
			EnumChildWindows(parent, (window, lParam) =>
			{
				if (match(window)) found = window;
				return found == IntPtr.Zero;
			}, IntPtr.Zero);
			return found;
		}

		static string ClassName(IntPtr window)
		{
			var name = new StringBuilder(256);
			GetClassName(window, name, name.Capacity);
			return name.ToString();
		}

		delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

		[DllImport("user32.dll")]
		static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll")]
		static extern int GetDlgCtrlID(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);

		[DllImport("user32.dll")]
		static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
	}
}
