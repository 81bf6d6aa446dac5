/*
 * Builds a combo box helper for LinkLevels that offers Plain and Flat with Plain as the default,
 * and labels each choice from a static display-name table.
 */
using System.Collections.Generic;
using O2Lib;
using FrozenLib;
using FrozenLib.Model;
using O2Lib.ObjectModel;
using FrozenLib.Windows.Shell;
using FrozenLib.Collections;
using FrozenLib.Threading;
using O2Lib.Components;

namespace O2Handler.Wpf.Common
{
	internal class ComboBoxHelper_CmdLinkLevels : ComboBoxHelper<ComboBoxHelper_CmdLinkLevels, LinkLevels>
	{
		/// <summary>
		/// PureLink has a display name in the table but is not offered as an item.
		/// </summary>
		public ComboBoxHelper_CmdLinkLevels()
			: base(LinkLevels.Plain, new[]
			{
				ToItemDef(LinkLevels.Plain),
				ToItemDef(LinkLevels.Flat),
			})
		{
		}

		private static ItemDef ToItemDef(LinkLevels value)
		{
			return new ItemDef(value, LinkLevelsUtility.ToDisplayName(value));
		}
	}

	public class LinkLevelsUtility
	{
		public static string ToDisplayName(LinkLevels value)
		{
			// Throws KeyNotFoundException for a LinkLevels value with no entry in the table.
			return displayNames[value];
		}

		private static Dictionary<LinkLevels, string> displayNames;
		/// <summary>
		/// Fills the table once, before the first ToDisplayName call.
		/// </summary>
		static LinkLevelsUtility()
		{
			displayNames = new Dictionary<LinkLevels, string>();
			displayNames.Add(LinkLevels.PureLink, "純粋リンク");
			displayNames.Add(LinkLevels.Plain, "通常");
			displayNames.Add(LinkLevels.Flat, "リンク先を参照しない");
		}
	}
}
