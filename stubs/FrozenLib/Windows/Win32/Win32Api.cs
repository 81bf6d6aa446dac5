// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;

namespace FrozenLib.Windows.Win32
{
	public static class Win32Api
	{
		[Flags]
		public enum SEM : uint
		{
			FailCriticalErrors = 0x0001,
		}

		/// <summary>
		/// Sets the process's error mode and returns the previous one.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern SEM SetErrorMode(SEM mode);
	}
}
