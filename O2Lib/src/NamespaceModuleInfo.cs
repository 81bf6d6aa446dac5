/*
 * Holds a module's namespace name; Create copies INamespaceModule.Namespace, which RootNsLookup
 * uses as the table key.
 */
using System;
using FrozenLib;

namespace O2Lib
{
	public class NamespaceModuleInfo : ValueClass<NamespaceModuleInfo>
	{
		public string Namespace;

		public static NamespaceModuleInfo Create(INamespaceModule lookup)
		{
			if (lookup == null)
				throw new ArgumentNullException("lookup");
			return new NamespaceModuleInfo { Namespace = lookup.Namespace };
		}
	}
}
