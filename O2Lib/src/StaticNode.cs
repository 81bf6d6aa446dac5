/*
 * In-memory node whose folder, folder level and properties sit in fields set by its setters; reads
 * return whatever was last stored.
 */
using System;
using System.Collections.Generic;

namespace O2Lib
{
	public class StaticNode : NamedNodeBase
	{
		INodeFolder folder;
		FolderLevels folderLevel = FolderLevels.None;

		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public StaticNode(NodeId parentID, NodeId id, string name)
			: base(parentID, id, name)
		{ }

		public override FolderLevels FolderLevel
		{
			get { return folderLevel; }
		}

		public override INodeFolder GetFolder(DateTime since)
		{
			// The since time is ignored; the result is null until SetFolder is called.
			return folder;
		}

		public override bool GetProperty(string name, out object value)
		{
			return properties.TryGetValue(name, out value);
		}

		public void SetFolder(INodeFolder value)
		{
			folder = value;
		}

		public void SetFolderLevel(FolderLevels value)
		{
			folderLevel = value;
		}

		public void SetProperty<T>(NodeProperties.IDef<T> def, T value)
		{
			// Keyed by the definition name, so a second set for the same name overwrites the
			// first.
			properties[def.Name] = value;
		}
	}
}
