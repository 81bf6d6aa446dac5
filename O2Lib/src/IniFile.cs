/*
 * Parses INI text into named groups of name/value items. Lines are read in order and blank lines
 * are skipped. A key=value line joins the current group, and a [name] line closes the current
 * group and starts a new one. Items before the first header form a group with a null name, which
 * is kept only if it has items.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib
{
	[ValueTreeFromMembers]
	public class IniFile : ValueClass<IniFile>
	{
		public readonly IniGroup[] Groups;

		public IniFile(IniGroup[] groups)
		{
			this.Groups = groups;
		}

		public static IniFile Load(string filePath)
		{
			using (StreamReader reader = new StreamReader(filePath, Encoding.Default))
				return Load(reader);
		}

		public static IniFile Load(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			string groupName = null;
			List<IniGroup> list = new List<IniGroup>();
			List<IniItem> items = new List<IniItem>();
			for (; ; )
			{
				string line = reader.ReadLine();
				if (line == null)
					break;
				if (regexEmpty.IsMatch(line))
					continue;
				// Items are tried before headers, so "[a=b]" becomes an item named "[a" with value
				// "b]"; lines matching neither pattern are ignored.
				Match match = regexItem.Match(line);
				if (match.Success)
				{
					// Names and values keep their spaces: "a = b" gives name "a " and value " b".
					items.Add(new IniItem(match.Groups[1].Value, match.Groups[2].Value));
					continue;
				}
				match = regexGroup.Match(line);
				if (match.Success)
				{
					list.Add(new IniGroup(groupName, items.ToArray()));
					groupName = match.Groups[1].Value;
					items.Clear();
					continue;
				}
			}
			list.Add(new IniGroup(groupName, items.ToArray()));
			// list always holds the group closed last, so list[0] exists; an empty file therefore
			// yields no groups.
			if (list[0].Items.Length == 0)
				list.RemoveAt(0);
			return new IniFile(list.ToArray());
		}

		public IniGroup this[string name]
		{
			get
			{
				foreach (IniGroup group in this.Groups)
				{
					// The first group with a matching name wins, and no match throws
					// ArgumentException.
					if (group.Name == name)
						return group;
				}
				throw new ArgumentException("name");
			}
		}

		private static Regex regexEmpty = new Regex(@"^\s*$", RegexOptions.Compiled);
		private static Regex regexGroup = new Regex(@"^\[(.*)\]\s*$", RegexOptions.Compiled);
		private static Regex regexItem = new Regex(@"^([^=]*)=(.*)$", RegexOptions.Compiled);
	}

	[ValueTreeFromMembers]
	public class IniGroup : ValueClass<IniGroup>
	{
		public readonly string Name;
		public readonly IniItem[] Items;

		public IniGroup(string name, IniItem[] items)
		{
			this.Name = name;
			this.Items = items;
		}

		public IniItem this[string name]
		{
			get
			{
				foreach (IniItem item in this.Items)
				{
					if (item.Name == name)
						return item;
				}
				throw new ArgumentException("name");
			}
		}
	}

	[ValueTreeFromMembers]
	public class IniItem : ValueClass<IniItem>
	{
		public readonly string Name;
		public readonly string Value;

		public IniItem(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}
	}
}
