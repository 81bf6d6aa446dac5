// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace FrozenLib.Framework.ExtensionModule
{
	/// <summary>
	/// Keeps the modules of one kind: module classes are found in the assemblies added with
	/// AddModuleAssembly, and AddDefaultModules creates each one once and describes it by its info.
	/// </summary>
	public abstract class ModuleManagerBase<TModule, TInfo>
	{
		/// <summary>
		/// One loaded module with its info.
		/// </summary>
		public interface IModuleHandle
		{
			TInfo Info { get; }

			/// <summary>
			/// The module, which was created when it was loaded, so it is there whatever create
			/// asks.
			/// </summary>
			TModule GetModule(bool create);
		}

		/// <summary>
		/// What is known of the modules of one module folder (assembly); callers derive their own
		/// kind of it.
		/// </summary>
		public class ModuleFolderInfo
		{
		}

		sealed class ModuleHandle : IModuleHandle
		{
			readonly TModule module;
			readonly TInfo info;

			public ModuleHandle(TModule module, TInfo info)
			{
				this.module = module;
				this.info = info;
			}

			public TInfo Info
			{
				get { return this.info; }
			}

			public TModule GetModule(bool create)
			{
				return this.module;
			}
		}

		readonly object sync = new object();
		readonly List<Assembly> assemblies = new List<Assembly>();
		readonly HashSet<Type> loadedTypes = new HashSet<Type>();
		readonly List<IModuleHandle> modules = new List<IModuleHandle>();

		/// <summary>
		/// The loaded modules, in the order of their assemblies and their types.
		/// </summary>
		public IEnumerable<IModuleHandle> Modules
		{
			get
			{
				lock (this.sync) return this.modules.ToArray();
			}
		}

		/// <summary>
		/// Adds an assembly to look for modules in; one added twice counts once.
		/// </summary>
		public void AddModuleAssembly(Assembly assembly)
		{
			if (assembly == null) throw new ArgumentNullException("assembly");
			lock (this.sync)
			{
				if (!this.assemblies.Contains(assembly)) this.assemblies.Add(assembly);
			}
		}

		/// <summary>
		/// Creates every module class of the added assemblies that is not loaded yet. A class that
		/// cannot be created or described is traced and left out.
		/// </summary>
		public void AddDefaultModules()
		{
			lock (this.sync)
			{
				foreach (var assembly in this.assemblies)
				{
					foreach (var type in GetTypes(assembly))
					{
						if (type.IsAbstract || type.IsGenericTypeDefinition || !this.IsModuleType(type)) continue;
						if (!this.loadedTypes.Add(type)) continue;
						try
						{
							var module = (TModule)Activator.CreateInstance(type, true);
							this.modules.Add(new ModuleHandle(module, this.ToInfo(module)));
						}
						catch (Exception e)
						{
							Trace.TraceWarning("Module {0} was not loaded: {1}", type.FullName, e);
						}
					}
				}
			}
		}

		static Type[] GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(i => i != null).ToArray();
			}
		}

		/// <summary>
		/// Whether a concrete type of an added assembly is a module of this manager.
		/// </summary>
		protected abstract bool IsModuleType(Type type);

		protected abstract TInfo ToInfo(TModule module);
	}

	/// <summary>
	/// Modules marked with an attribute type (not inherited from a base class) and implementing
	/// TModule; toInfo describes each created module.
	/// </summary>
	public class ModuleManager<TModule, TInfo> : ModuleManagerBase<TModule, TInfo>
	{
		readonly Type attributeType;
		readonly Func<TModule, TInfo> toInfo;

		public ModuleManager(Type attributeType, Func<TModule, TInfo> toInfo)
		{
			if (attributeType == null) throw new ArgumentNullException("attributeType");
			if (toInfo == null) throw new ArgumentNullException("toInfo");
			this.attributeType = attributeType;
			this.toInfo = toInfo;
		}

		protected override bool IsModuleType(Type type)
		{
			return type.IsDefined(this.attributeType, false) && typeof(TModule).IsAssignableFrom(type);
		}

		protected override TInfo ToInfo(TModule module)
		{
			return this.toInfo(module);
		}
	}
}
