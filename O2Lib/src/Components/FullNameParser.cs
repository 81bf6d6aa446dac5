/*
 * Picks the parser modules whose info matches a full name and asks them, highest priority first,
 * to turn it into a node id. The generic base builds a module manager from an attribute type and
 * an info factory, loads the default modules into it, and filters and orders them for each name.
 * The derived class fixes those two inputs and runs the parsing loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Framework.ExtensionModule;

namespace O2Lib.Components{
	public class FullNameParser_ModuleFolderInfo : ModuleManagerBase<IFullNameParser, FullNameParserInfo>.ModuleFolderInfo{}

	public class FromNameModules<TModule, TInfo>
		where TModule : IFromNameModule
		where TInfo : FromNameModuleInfo<TInfo>, new()
	{
		protected readonly ModuleManager<TModule, TInfo> modules;

		protected FromNameModules(Type attributeType, Func<TModule, TInfo> toInfo){
			modules = new ModuleManager<TModule, TInfo>(attributeType, toInfo);
			// Runs right after the manager is created, so every later GetModules call sees the
			// default modules.
			ExtensionModuleAssemblies.LoadDefaultModules<TModule, TInfo>(modules);
		}

		protected ModuleManagerBase<TModule, TInfo>.IModuleHandle[] GetModules(string name){
			var r = new List<ModuleManagerBase<TModule, TInfo>.IModuleHandle>();
			foreach(var mod in modules.Modules){
				var info = mod.Info;
				if(info.IsMatch(name)) r.Add(mod);
			}
			// Sorting ascending and then reversing puts higher priority first.
			r.Sort(Compare);
			r.Reverse();
			return r.ToArray();
		}

		static int Compare(ModuleManagerBase<TModule, TInfo>.IModuleHandle l, ModuleManagerBase<TModule, TInfo>.IModuleHandle r){
			return l.Info.Priority.CompareTo(r.Info.Priority);
		}
	}

	public class FullNameParserModules : FromNameModules<IFullNameParser, FullNameParserInfo>{
		public FullNameParserModules()
			: base(typeof(FullNameParserAttribute), FullNameParserInfo.Create)
		{}

		public NodeId ParseFullName(string fullName){
			if(fullName == null) throw new ArgumentNullException("fullName");
			
			// The first non-null id wins; a module that throws is reported and the next one is
			// tried.
			foreach(var mod in GetModules(fullName)){
				try{
					var id = mod.GetModule(true).ParseFullName(fullName);
					if(id != null) return id;
				}
				catch(Exception e){
					Trace.Fail(String.Format("名前の解析中にエラーが発生しました。\nFullName:{0}\nMessage:{1}", fullName, e.Message));
				}
			}
			// Reached when no module matches, or when every matching module returned null or
			// threw.
			return null;
		}
	}
}
