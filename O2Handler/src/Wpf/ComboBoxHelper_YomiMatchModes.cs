using O2Handler.Configs;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf
{
	/// <summary>
	/// Fills a combo box with the reading-match modes and their labels. None is the default
	/// selection.
	/// </summary>
	internal class ComboBoxHelper_YomiMatchModes : ComboBoxHelper<ComboBoxHelper_YomiMatchModes, YomiMatchModes>
	{
		public ComboBoxHelper_YomiMatchModes()
			: base
			(
				YomiMatchModes.None,
				new ItemDef(YomiMatchModes.None,     "なし"),
				new ItemDef(YomiMatchModes.Imm,      "古いIME"),
				new ItemDef(YomiMatchModes.ChaSen,   "ChaSen")
			) { }
	}
}
