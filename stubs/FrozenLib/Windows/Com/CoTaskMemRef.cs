// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;

namespace FrozenLib.Windows.Com
{
	/// <summary>
	/// A copy of some bytes in COM task memory, freed on Dispose.
	/// </summary>
	public sealed class CoTaskMemRef : IDisposable
	{
		IntPtr value;

		public CoTaskMemRef(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			value = Marshal.AllocCoTaskMem(data.Length);
			Marshal.Copy(data, 0, value, data.Length);
		}

		public IntPtr Value
		{
			get { return value; }
		}

		public void Dispose()
		{
			if (value == IntPtr.Zero) return;
			Marshal.FreeCoTaskMem(value);
			value = IntPtr.Zero;
		}
	}
}
