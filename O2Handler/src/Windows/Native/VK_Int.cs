namespace O2Handler.Windows.Native
{
	/// <summary>
	/// Windows virtual-key codes as int values, as GetAsyncKeyState and RegisterHotKey take them.
	/// Any other key is a cast from KeyInterop.VirtualKeyFromKey.
	/// </summary>
	public enum VK_Int : int
	{
		SHIFT = 0x10,
		CONTROL = 0x11,
		MENU = 0x12,
		LWIN = 0x5B,
		RWIN = 0x5C,
	}
}
