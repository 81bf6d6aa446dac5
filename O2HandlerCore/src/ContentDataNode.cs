/*
 * Holds one node of parsed content: id, name, optional link target and modification time, name
 * separator, and child nodes forming a tree.
 */
using System;

namespace O2Handler
{
	public class ContentDataNode
	{
		public string Id;
		public string Name;
		public Uri LinkTarget;
		public DateTime? LastModified;
		public string NameSeparator;
		public ContentDataNode[] Nodes;

		/// <summary>
		/// A single shared instance with empty Id and Name and every other field null.
		/// </summary>
		public static readonly ContentDataNode Empty;

		static ContentDataNode()
		{
			Empty = new ContentDataNode();
			Empty.Id = string.Empty;
			Empty.Name = string.Empty;
			Empty.LinkTarget = null;
			Empty.LastModified = null;
			Empty.NameSeparator = null;
			Empty.Nodes = null;
		}
	}
}
