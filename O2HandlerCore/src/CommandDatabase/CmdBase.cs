/*
 * Holds the state every command-database entry shares: number, id, owner, name, folder level,
 * search depth and description. Each constructor registers the entry in the database table.
 * Derived constructors set their own fields and then call OnInit, which adds the entry to its
 * owner. Setters report changes to the owner through OnModify.
 */
namespace O2Handler.CommandDatabase
{
	using System;
	using O2Lib;
	using O2Lib.Namespaces;

	public abstract class CmdBase : NodeBase, INode
	{
		readonly CmdDB db;
		readonly long no;
		readonly NodeId id;
		CmdFolder owner;
		string name;
		FolderLevels folderLevel;
		int searchDepth;
		string description;

		/// <summary>
		/// The id is db.Id plus the number as decimal text, so number 42 gives sub id "42". Table
		/// registration happens before any derived field is set.
		/// </summary>
		CmdBase(CmdDB db, CmdFolder parent, long no)
		{
			this.db = db;
			this.no = no;
			this.id = db.Id.CreateSubId(no.ToString());
			this.owner = parent;

			db.table_Add(this);
		}

		protected void OnInit()
		{
			if (owner != null)
				owner.items_Add(this);
		}

		protected CmdBase(CmdDB db, CmdFolder parent, string name, FolderLevels folderLevel)
			: this(db, parent, db.GetNewNO())
		{
			this.name = name;
			this.folderLevel = folderLevel;
			// A new entry has no search-depth limit until one is set.
			this.searchDepth = int.MaxValue;
		}

		protected CmdBase(CmdDB db, CmdFolder parent, CmdBaseXml data)
			: this(db, parent, data.No)
		{
			this.name = data.Name;
			this.folderLevel = data.FolderLevel;
			this.searchDepth = data.SearchDepth;
			this.description = data.Description;
		}

		public abstract bool CanMoveTo(CmdFolder target);

		#region properties
		public NodeId Id
		{
			get
			{
				return id;
			}
		}

		public long NO
		{
			get
			{
				return no;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				if (name != value)
				{
					name = value;
					OnModify();

					if (NameChanged != null)
						NameChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler NameChanged;

		public FolderLevels FolderLevel
		{
			get
			{
				return folderLevel;
			}

			set
			{
				if (folderLevel != value)
				{
					folderLevel = value;
					OnModify();
				}
			}
		}

		[NodeProperty]
		public int SearchDepth
		{
			get
			{
				return searchDepth;
			}

			set
			{
				if (searchDepth != value)
				{
					searchDepth = value;
					OnModify();
				}
			}
		}

		/// <summary>
		/// With no owner, the database node itself is the parent.
		/// </summary>
		public NodeId Parent
		{
			get
			{
				if (owner == null)
					return db.Id;
				else
					return owner.Id;
			}
		}

		public CmdFolder Owner
		{
			get
			{
				return owner;
			}
		}

		public CmdDB DB
		{
			get
			{
				return db;
			}
		}

		[NodeProperty]
		public bool IsExists
		{
			get
			{
				// True only while the Owner chain reaches the database root, so an entry detached
				// by MoveTo(null) gives false.
				return db.Root.Contains(this);
			}
		}

		public string Description
		{
			get
			{
				return description;
			}

			set
			{
				description = value;
				OnModify();
			}
		}
		#endregion

		#region commands
		[NodeMethod]
		public void Delete()
		{
			// Delete works in two stages. The first call moves the entry into the trash, and a
			// second call on an entry inside the trash detaches it and removes it from the table.
			// Entries without an owner, such as the root, throw.
			if (owner == null)
				throw new InvalidOperationException();

			if (db.Trash.Contains(this))
			{
				MoveTo(null);
				db.table_Remove(this);
			}
			else
				MoveTo(db.Trash);
		}

		public void MoveTo(CmdFolder target)
		{
			if (owner == null)
				throw new InvalidOperationException();

			if (target != null && !CanMoveTo(target))
				throw new ArgumentException("target");

			// The old owner releases the entry before the field changes. A null target leaves the
			// entry detached, after which MoveTo and Delete throw.
			owner.items_Remove(this);
			owner = target;
			if (owner != null)
				owner.items_Add(this);
		}
		#endregion

		#region xml
		protected void SetToXml(CmdBaseXml xml)
		{
			xml.FolderLevel = folderLevel;
			xml.Name = name;
			xml.No = no;
			xml.SearchDepth = searchDepth;
			xml.Description = description;
		}
		#endregion

		protected void OnModify()
		{
			if (owner != null)
				owner.RaiseDescendantChangedEvent(true);
		}
	}
}
