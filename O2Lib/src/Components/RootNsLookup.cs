/*
 * Maps namespace names to root nodes for the application. The constructor creates the resolver and
 * loads the default namespace modules. It then registers the NsNs listing node and adds one entry
 * per module namespace. An entry either holds a node given to AddNamespace or a module handle
 * whose node is built on first lookup and held only weakly, so it can be rebuilt after collection.
 * Lookups and the NsNs listing read the shared table under its lock. The class also raises the
 * QueryStopWorks and Exit events it exposes as IApplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Threading;

namespace O2Lib.Components
{
	public class RootNsLookup : NsNodeBase, ISubNodeLookupByName, ISubNodeLookupByNameId, IApplication
	{
		public RootNsLookup(IBGThreads bg)
			: base(null, NodeId.Root, "")
		{
			this.resolver = new NodeResolver(bg, this);
			this.nsns = new NsNs(this);
			ExtensionModuleAssemblies.LoadDefaultModules(this.modules);
			// NsNs is registered under its own Name before module entries, so a module declaring
			// the same namespace makes Dictionary.Add throw.
			this.AddNamespace(this.nsns);
			foreach (ModuleManagerBase<INamespaceModule, NamespaceModuleInfo>.IModuleHandle module in this.modules.Modules)
				this.table.Add(module.Info.Namespace, new Entry(this, module));
		}

		public void AddNamespace(string ns, INode node)
		{
			if (ns == null)
				throw new ArgumentNullException("ns");
			if (node == null)
				throw new ArgumentNullException("node");
			// A namespace name already in the table makes Dictionary.Add throw ArgumentException.
			lock (this.table)
				this.table.Add(ns, new Entry(this, ns, node));
		}

		public override FolderLevels FolderLevel
		{
			get { return FolderLevels.Normal; }
		}

		public override INodeFolder GetFolder(DateTime since)
		{
			return this.nsns.GetFolder(since);
		}

		INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
		{
			Entry entry;
			// The lock covers only the table read, and GetRoot runs outside it, so building a
			// module node does not hold up other lookups or additions.
			lock (this.table)
			{
				if (!this.table.TryGetValue(name, out entry))
					return null;
			}
			// The time argument is not used, and unknown names return null above.
			return entry.GetRoot(this);
		}

		public event EventHandler QueryStopWorks;

		public event EventHandler Exit;

		public void RaiseQueryStopWorksEvent()
		{
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot lead to invoking null.
			EventHandler handler = this.QueryStopWorks;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void RaiseExitEvent()
		{
			EventHandler handler = this.Exit;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public NodeResolver Resolver
		{
			get { return this.resolver; }
		}

		NodeResolver IApplication.Resolver
		{
			get { return this.resolver; }
		}

		public void AddNamespace<T>(T lookup)
			where T : INode, INodeLookup
		{
			this.AddNamespace(lookup.Name, lookup);
		}

		private readonly NodeResolver resolver;
		private readonly Dictionary<string, Entry> table = new Dictionary<string, Entry>();
		private readonly ModuleManager<INamespaceModule, NamespaceModuleInfo> modules = new ModuleManager<INamespaceModule, NamespaceModuleInfo>(typeof(NamespaceModuleAttribute), NamespaceModuleInfo.Create);
		private readonly NsNs nsns;

		private class NsNs : NsNodeBase
		{
			public NsNs(RootNsLookup owner)
				: base("Namespaces")
			{
				this.owner = owner;
			}

			protected override IEnumerable<INode> GetSubNodesOverride()
			{
				// Sorted ordinally by key so the listing order does not depend on insertion order;
				// the table is read whole under its lock, as AddNamespace writes it under the lock.
				lock (this.owner.table)
					return this.owner.table
						.OrderBy(i => i.Key)
						.Select(i => i.Value.GetLink())
						.ToArray();
			}

			private readonly RootNsLookup owner;
		}

		private class Entry
		{
			private Entry(RootNsLookup owner, string ns)
			{
				// Each link is built from the NsNs id, the namespace name and the root id's sub-id
				// for that name, at the heavy link level.
				this.link = new LinkNode(owner.nsns.Id, ns, owner.Id.CreateSubId(ns)) { LinkLevel = LinkLevels.Heavy };
			}

			public Entry(RootNsLookup owner, ModuleManagerBase<INamespaceModule, NamespaceModuleInfo>.IModuleHandle module)
				: this(owner, module.Info.Namespace)
			{
				this.module = module;
			}

			public Entry(RootNsLookup owner, string ns, INode root)
				: this(owner, ns)
			{
				this.root = root;
			}

			public INode GetRoot(IApplication app)
			{
				// A node given to AddNamespace is returned as is; otherwise module is set and its
				// node is built lazily.
				if (this.root != null)
					return this.root;
				INode root;
				// The lock lets one thread at a time build the module node while none is alive;
				// once the weakly held node is collected, the next call builds a new one.
				lock (this.cache)
				{
					root = this.cache.Target;
					if (root == null)
					{
						root = this.module.GetModule(true).GetNode(app);
						this.cache.Target = root;
					}
				}
				return root;
			}

			public INode GetLink()
			{
				return this.link;
			}

			private readonly INode link;
			private readonly INode root;
			private readonly ModuleManagerBase<INamespaceModule, NamespaceModuleInfo>.IModuleHandle module;
			private readonly WeakReferenceT<INode> cache = new WeakReferenceT<INode>(null);
		}
	}
}
