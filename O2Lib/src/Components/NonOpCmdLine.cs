/*
 * Builds command-line tabs whose parts are CmdLine objects that all start at one fixed target
 * node. NonOpCmdLineTabs creates NonOpCmdLine tabs, and each tab creates its CmdLine parts through
 * NewPart. A finder set on the tabs passes to every existing tab and from each tab to every part,
 * while tabs and parts made later copy the finder their creator holds. NonOpCmdLineTabsLogic wires
 * the tabs to a resolver and target and opens one tab at once.
 */
using System;
using FrozenLib.Collections;

namespace O2Lib.Components
{
	public class NonOpCmdLine : OpCmdLine<CmdLine>
	{
		public NonOpCmdLine(NodeResolver resolver, INode target)
		{
			if (resolver == null)
				throw new ArgumentNullException("resovler");
			if (target == null)
				throw new ArgumentNullException("target");

			this.resolver = resolver;
			this.target = target;
			// Init gets an empty operator array, so this line is set up with no operator
			// characters.
			this.Init(new char[0]);
		}

		public IFinder Finder
		{
			get { return this.finder; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				this.finder = value;
				foreach (CmdLine item in this.Parts)
				{
					// Existing parts take the new finder and are reloaded; parts created later get
					// it in NewPart.
					item.Finder = value;
					item.Reload();
				}
			}
		}

		/// <summary>
		/// prev and op are not used, so every part starts fresh at the same target.
		/// </summary>
		protected override CmdLine NewPart(CmdLine prev, char op)
		{
			CmdLine result = new CmdLine(this.resolver);
			result.Finder = this.finder;
			result.MoveTo(this.target);
			return result;
		}

		private readonly NodeResolver resolver;
		private readonly INode target;
		private IFinder finder = EmptyFinder.GetInstance();
	}

	public class NonOpCmdLineTabs : OpCmdLineTabs<NonOpCmdLine>
	{
		public NonOpCmdLineTabs(NodeResolver resolver, INode target)
		{
			if (resolver == null)
				throw new ArgumentNullException("resovler");
			if (target == null)
				throw new ArgumentNullException("target");

			this.resolver = resolver;
			this.target = target;
		}

		public IFinder Finder
		{
			get { return this.finder; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				this.finder = value;
				foreach (NonOpCmdLine opLine in this.Tabs)
					opLine.Finder = value;
			}
		}

		protected override NonOpCmdLine NewOpCmdLine()
		{
			return new NonOpCmdLine(this.resolver, this.target) { Finder = this.finder };
		}

		private readonly NodeResolver resolver;
		private readonly INode target;
		private IFinder finder = EmptyFinder.GetInstance();
	}

	public class NonOpCmdLineTabsLogic : OpCmdLineTabsLogic<NonOpCmdLineTabs, NonOpCmdLine>
	{
		public NonOpCmdLineTabsLogic(NodeResolver resolver, INode target)
			: base(resolver)
		{
			this.UITabs = new NonOpCmdLineTabs(resolver, target);
			this.UITabs.ActivateNewTab();
		}
	}
}
