/*
 * Supplies display names for five FolderLevels values and a combo box definition that lists them
 * in a fixed order, with NonFolder selected by default. The names are stored in a dictionary that
 * the static constructor fills once. ToDisplayName indexes that dictionary directly, so any
 * FolderLevels value not added there throws KeyNotFoundException.
 */
using System.Collections.Generic;
using O2Lib;

namespace O2Handler.Wpf.Common
{
	class ComboBoxHelper_FolderLevels : ComboBoxHelper<ComboBoxHelper_FolderLevels, FolderLevels>
	{
		public ComboBoxHelper_FolderLevels()
			: base(FolderLevels.NonFolder, ToItemDef(FolderLevels.Current), ToItemDef(FolderLevels.FulltextSearch), ToItemDef(FolderLevels.NameSearch), ToItemDef(FolderLevels.FromRoot), ToItemDef(FolderLevels.NonFolder))
		{
		}

		/// <summary>
		/// Each value is paired with its FolderLevelsUtility name, so the combo box shows the same
		/// text that ToDisplayName returns.
		/// </summary>
		private static ItemDef ToItemDef(FolderLevels value)
		{
			return new ItemDef(value, FolderLevelsUtility.ToDisplayName(value));
		}
	}

	public class FolderLevelsUtility
	{
		private static Dictionary<FolderLevels, string> displayNames;

		public static string ToDisplayName(FolderLevels value)
		{
			return displayNames[value];
		}

		static FolderLevelsUtility()
		{
			displayNames = new Dictionary<FolderLevels, string>();
			displayNames.Add(FolderLevels.Current, "\u30AB\u30EC\u30F3\u30C8\u30D5\u30A9\u30EB\u30C0\u6271\u3044");
			displayNames.Add(FolderLevels.FulltextSearch, "\u5168\u6587\u691C\u7D22\u5BFE\u7167\u306B\u542B\u3081\u308B");
			displayNames.Add(FolderLevels.NameSearch, "\u540D\u524D\u691C\u7D22\u5BFE\u8C61\u306B\u542B\u3081\u308B");
			displayNames.Add(FolderLevels.FromRoot, "\u540D\u524D\u691C\u7D22\u5BFE\u8C61\u306B\u542B\u3081\u306A\u3044");
			displayNames.Add(FolderLevels.NonFolder, "\u30D5\u30A9\u30EB\u30C0\u6271\u3044\u3057\u306A\u3044");
		}
	}

}
