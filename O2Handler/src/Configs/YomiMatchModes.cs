/*
 * Lists the modes for matching readings: None, Imm or ChaSen.
 */
using System.Windows;
using Microsoft.Win32;
using FrozenLib;
using O2Handler;
namespace O2Handler.Configs
{
	public enum YomiMatchModes
	{
		None,
		Imm,
		ChaSen,
	}
}
