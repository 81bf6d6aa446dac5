/*
 * Modifier-key bit flags that combine by OR; for example, ALT | SHIFT gives 0x5.
 */
using System;

namespace O2Handler.Windows.Native
{
	[Flags]
	public enum MOD : uint
	{
		NONE = 0x0,
		ALT = 0x1,
		CONTROL = 0x2,
		SHIFT = 0x4,
		WIN = 0x8,
	}
}
