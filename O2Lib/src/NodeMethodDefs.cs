/*
 * Holds all NodeMethodDefs that share one name and tries them in array order, returning the first
 * non-null method or link result, or null when none fits.
 */
using System;

namespace O2Lib
{
	internal struct NodeMethodDefs
	{
		private readonly NodeMethodDef[] defs;

		public NodeMethodDefs(NodeMethodDef[] defs)
		{
			if (defs == null)
				throw new ArgumentNullException("defs");
			// An empty array is rejected because Name reads the first entry.
			if (defs.Length == 0)
				throw new ArgumentException("defs");
			this.defs = defs;
		}

		public string Name
		{
			get { return defs[0].Name; }
		}

		public INodeMethod GetMethod(NodeResolver resolver, INode node, object target, INode[][] arguments)
		{
			foreach (var i in defs)
			{
				var m = i.GetMethod(resolver, node, target, arguments);
				if (m != null)
					return m;
			}
			return null;
		}

		public NodeId[] GetMethodLink(object target)
		{
			foreach (var i in defs)
			{
				var m = i.GetMethodLink(target);
				if (m != null)
					return m;
			}
			return null;
		}
	}
}
