/*
 * Holds a command database as a namespace node with a root folder, a trash folder and a table from
 * item numbers to items. The database is rebuilt from a CmdDBXml, and ToXml writes it back,
 * together with the last issued number so that numbering continues after a reload. Node lookups
 * below the namespace map "root" and "trash" to the folders and any other name to a table entry.
 * Items enter and leave the table through table_Add and table_Remove, and GetNewNO issues numbers
 * that are not in use.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.CommandDatabase
{
	public class CmdDBXml
	{
		public CmdFolderXml Root;
		public CmdFolderXml Trash;
		public long LastNo;
		public static LocalPath DefaultFilePath
		{
			get
			{
				return LocalPath.UserDirectory["cmddb.xml"];
			}
		}
	}
	public class CmdDB : NsNodeBase
	{
		public const string Namespace = "CommandDatabase";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
		public static readonly NodeId RootId = NamespaceId.CreateSubId("root");

		private CmdFolder root;
		private CmdFolder trash;
		private long lastNo;
		private readonly Dictionary<long, CmdBase> table = new Dictionary<long, CmdBase>();

		/// <summary>
		/// A null xml or a missing folder gives a fresh empty folder with the default name, and
		/// lastNo then starts at 0.
		/// </summary>
		public CmdDB(CmdDBXml xml) : base(Namespace) {
			if(xml == null || xml.Root == null){
				this.root = new CmdFolder(this, null, "root");
			}else{
				this.root = new CmdFolder(this, null, xml.Root);
			}
			if(xml == null || xml.Trash == null){
				this.trash = new CmdFolder(this, null, "trash");
			}else{
				this.trash = new CmdFolder(this, null, xml.Trash);
			}
			if(xml != null){
				this.lastNo = xml.LastNo;
			}
		}

		protected override bool IsDescendantChangedSupported {
			get { return true; }
		}


		public CmdFolder Root {
			get { return this.root; }
		}

		public CmdFolder Trash {
			get { return this.trash; }
		}

		public CmdDBXml ToXml()
		{
			return new CmdDBXml()
			{
				Root = this.root.ToXml(), 
				Trash = this.trash.ToXml(),
				LastNo = this.lastNo,
			};
		}

		protected override INode GetNodeByIdImpl(NodeId id, DateTime time)
		{
			// Only direct children of the namespace are resolved here; any deeper id returns null.
			if(id.Depth == this.Id.Depth + 1){
				switch(id.Name){
					case "root":
						return this.root;
					case "trash":
						return this.trash;
				}
				lock (this.table)
				{
					// Names other than root and trash must parse as a long, and a name that does
					// not parse makes long.Parse throw. A number with no entry leaves item null,
					// and null is returned.
					long no = long.Parse(id.Name);
					CmdBase item;
					this.table.TryGetValue(no, out item);
					return item;
				}
			}else{
				return null;
			}
		}
		#region table
		internal void table_Add(CmdBase item)
		{
			lock (this.table)
			{
				// Dictionary.Add throws ArgumentException if an item with the same number is
				// already registered.
				this.table.Add(item.NO, item);
			}
		}
		internal void table_Remove(CmdBase item)
		{
			lock (this.table)
			{
				this.table.Remove(item.NO);
			}
			// A folder takes its items with it.
			var folder = item as CmdFolder;
			if (folder != null)
			{
				foreach (var sub in folder.Items)
					table_Remove(sub);
			}
		}
		#endregion
		internal long GetNewNO()
		{
			// At long.MaxValue the counter wraps to 0, so the next number is 1. For example, with
			// lastNo 5 and 6 and 7 taken, the loop returns 8.
			if (this.lastNo == long.MaxValue)
			{
				this.lastNo = 0;
			}
			this.lastNo++;
			while (this.table.ContainsKey(this.lastNo))
			{
					this.lastNo++;
			}
			return this.lastNo;
		}
	}
}
