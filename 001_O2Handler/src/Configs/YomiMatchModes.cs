using System.Windows;
using Microsoft.Win32;
using FrozenLib;
using O2Handler;
using O2Handler.Classes;
using O2Handler.Windows.ControlsUI;
using O2Handler.CardManager;
using O2Lib.Parsers;
namespace O2Handler.Configs
{
	/// <summary>
	/// None is zero, so an unset mode field means no reading matching.
	/// </summary>
	public enum YomiMatchModes
	{
		None,
		Imm,
		ChaSen,
	}
}
