// Stand-in for KanziToYomi.exe, the maker's helper program that O2Handler starts from res\ for
// yomi matching by the IME (KanziToYomiByImm): written from that caller. Windows only (IMM32).
using System;
using System.Runtime.InteropServices;

namespace KanziToYomi
{
	/// <summary>
	/// Reads kanji runs from standard input, one per line, and writes the reading of each on its
	/// own line of standard output, in the same order: the first candidate of the Japanese IME's
	/// reverse conversion. A line it cannot convert is written back as it came.
	/// </summary>
	static class Program
	{
		const int LANG_JAPANESE = 0x0411;
		const int GCL_REVERSECONVERSION = 0x0002;

		static void Main()
		{
			var ime = FindJapaneseIme();
			var context = ImmCreateContext();
			try
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					var yomi = ToYomi(ime, context, line);
					Console.WriteLine(string.IsNullOrEmpty(yomi) ? line : yomi);
				}
			}
			finally
			{
				ImmDestroyContext(context);
			}
		}

		/// <summary>The keyboard layout of the Japanese IME, or zero when none is installed.</summary>
		static IntPtr FindJapaneseIme()
		{
			var layouts = new IntPtr[GetKeyboardLayoutList(0, null)];
			GetKeyboardLayoutList(layouts.Length, layouts);
			foreach (var layout in layouts)
			{
				if (((long)layout & 0xFFFF) == LANG_JAPANESE && ImmIsIME(layout)) return layout;
			}
			return IntPtr.Zero;
		}

		/// <summary>The first candidate of the reverse conversion, or null when there is none.</summary>
		static string ToYomi(IntPtr ime, IntPtr context, string text)
		{
			if (ime == IntPtr.Zero || text.Length == 0) return null;
			int size = ImmGetConversionList(ime, context, text, IntPtr.Zero, 0, GCL_REVERSECONVERSION);
			if (size <= 0) return null;
			var list = Marshal.AllocHGlobal(size);
			try
			{
				if (ImmGetConversionList(ime, context, text, list, size, GCL_REVERSECONVERSION) <= 0) return null;
				// CANDIDATELIST: dwSize, dwStyle, dwCount, dwSelection, dwPageStart, dwPageSize, then
				// dwOffset[dwCount], each counted from the start of the list.
				if (Marshal.ReadInt32(list, 8) == 0) return null;
				return Marshal.PtrToStringUni(list + Marshal.ReadInt32(list, 24));
			}
			finally
			{
				Marshal.FreeHGlobal(list);
			}
		}

		[DllImport("user32.dll")]
		static extern int GetKeyboardLayoutList(int nBuff, [Out] IntPtr[] lpList);

		[DllImport("imm32.dll")]
		static extern bool ImmIsIME(IntPtr hKL);

		[DllImport("imm32.dll")]
		static extern IntPtr ImmCreateContext();

		[DllImport("imm32.dll")]
		static extern bool ImmDestroyContext(IntPtr hIMC);

		[DllImport("imm32.dll", CharSet = CharSet.Unicode)]
		static extern int ImmGetConversionList(IntPtr hKL, IntPtr hIMC, string lpSrc, IntPtr lpDst, int dwBufLen, int uFlag);
	}
}
