using System;
using O2Handler.Configs;
using O2Lib;

namespace O2Handler.Components
{
	/// <summary>
	/// The main finder that MainFinderConfig names: a deep finder over the target and its
	/// sub-folders, with skip matching (and reading matching for the chosen yomi mode); the
	/// selectors sort each batch by match priority.
	/// </summary>
	public class CompoundMainFinder
	{
		readonly IFinder targetFinder;

		public CompoundMainFinder(NodeResolver resolver, MainFinderConfig config)
		{
			if (resolver == null) throw new ArgumentNullException("resolver");
			if (config == null) throw new ArgumentNullException("config");

			this.targetFinder = config.CreateFinder(resolver);
		}

		/// <summary>
		/// Searches the target handed to Find and its sub-folders.
		/// </summary>
		public IFinder TargetFinder
		{
			get { return this.targetFinder; }
		}
	}
}
