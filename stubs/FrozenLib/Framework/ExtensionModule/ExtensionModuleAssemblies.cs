// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FrozenLib.Framework.ExtensionModule
{
	/// <summary>
	/// The assemblies in which extension modules are looked for, as the program sets them at
	/// start; none until then.
	/// </summary>
	public static class ExtensionModuleAssemblies
	{
		static Assembly[] assemblies = new Assembly[0];

		/// <summary>
		/// The array now in use; a new one after each Set.
		/// </summary>
		internal static Assembly[] Current
		{
			get { return assemblies; }
		}

		/// <summary>
		/// Replaces the module assemblies; an assembly given twice is kept once.
		/// </summary>
		public static void Set(IEnumerable<Assembly> value)
		{
			if (value == null) throw new ArgumentNullException("value");
			var array = value.Distinct().ToArray();
			if (array.Contains(null)) throw new ArgumentNullException("value");
			assemblies = array;
		}

		public static Assembly[] Get()
		{
			return (Assembly[])assemblies.Clone();
		}

		/// <summary>
		/// Adds every module assembly to the manager, then loads its modules.
		/// </summary>
		public static void LoadDefaultModules<TModule, TInfo>(ModuleManagerBase<TModule, TInfo> manager)
		{
			if (manager == null) throw new ArgumentNullException("manager");
			foreach (var assembly in assemblies)
			{
				manager.AddModuleAssembly(assembly);
			}
			manager.AddDefaultModules();
		}
	}
}
