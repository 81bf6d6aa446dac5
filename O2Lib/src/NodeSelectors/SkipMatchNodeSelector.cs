/*
 * Builds skip-match name tables from a folder's nodes in folder order, so a table index points
 * back at the same node; the Yomi variant indexes converted readings instead of names.
 */
using System;

namespace O2Lib.NodeSelectors
{
	public class SkipMatchNodeSelector : SkipMatchNodeSelectorBase
	{
		protected override SkipMatchTable CreateNameTable(INodeFolder folder)
		{
			INode[] nodes = folder.Nodes;

			string[] names = new string[nodes.Length];

			for (int i = 0; i < nodes.Length; i++)
			{
				names[i] = nodes[i].Name;
			}

			return new SkipMatchTable(names);
		}
	}

	public class YomiMatchNodeSelector : SkipMatchNodeSelector
	{
		readonly IKanziToYomi kanziToYomi;

		readonly KanaToAlpha kanaToAlpha = new KanaToAlpha();

		public YomiMatchNodeSelector() : this(KanziToYomiByImm.CreateDefault()) { }

		public YomiMatchNodeSelector(IKanziToYomi kanziToYomi)
		{
			if (kanziToYomi == null) { throw new ArgumentNullException("kanziToYomi"); }

			this.kanziToYomi = kanziToYomi;
		}

		protected override SkipMatchTable CreateNameTable(INodeFolder folder)
		{
			INode[] nodes = folder.Nodes;

			string[] names = new string[nodes.Length];

			for (int i = 0; i < nodes.Length; i++) { names[i] = nodes[i].Name; }

			string[] readings = names;
			// If the reading conversion fails, the names stay in place and still go through the
			// alpha conversion.
			try { readings = kanziToYomi.ToYomi(readings); } catch { }
			readings = kanaToAlpha.ToAlpha(readings);

			for (int i = 0; i < readings.Length; i++)
			{
				// An entry whose converted reading equals its name is emptied, so the table only
				// carries readings that differ from the names.
				if (names[i] == readings[i]) { readings[i] = string.Empty; }
			}

			return new SkipMatchTable(readings);
		}
	}
}
