/*
 * Loads extension modules marked with a given attribute and lets subclasses pick those that apply
 * to a node id's namespace. A lazily created singleton per concrete type sits on top.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;

namespace O2Lib.Components {
  public class FromIdModules<TModule, TInfo> where TModule : IFromIdModule where TInfo : FromIdModuleInfo<TInfo>, new() {
    protected readonly ModuleManager<TModule, TInfo> modules;

    public FromIdModules(
      Type attributeType,
      Func<TModule, TInfo> toInfo
    ) {
      modules = new ModuleManager<TModule, TInfo>(attributeType, toInfo);
      // Modules are loaded once here; GetModules only filters this fixed set.
      ExtensionModuleAssemblies.LoadDefaultModules(modules);
    }

    protected IEnumerable<TModule> GetModules(NodeId id) {
      return GetModules(id, info => true);
    }

    protected IEnumerable<TModule> GetModules(NodeId id, Predicate<TInfo> isMatch) {
      var ns = id.Namespace;
      foreach (var item in modules.Modules) {
        var itemNs = item.Info.Namespaces;
        // A module with null Namespaces applies to every namespace; otherwise the id's namespace
        // must be in its list.
        if (itemNs == null || Array.IndexOf(itemNs, ns) != -1) {
          if (isMatch(item.Info)) {
            yield return item.GetModule(true);
          }
        }
      }
    }
  }

  public class FromIDModules<T, TInterface, TInfo> : FromIdModules<TInterface, TInfo>
    where T : FromIDModules<T, TInterface, TInfo>, new()
    where TInterface : IFromIdModule
    where TInfo : FromIdModuleInfo<TInfo>, new() {
    static T instance = default(T);
    static object instanceLock = new object();

    public FromIDModules(
      Type attributeType,
      Func<TInterface, TInfo> toInfo
    )
      : base(attributeType, toInfo) {
    }

    /// <summary>
    /// Double-checked locking: once the instance exists, the fast path skips the lock, and the lock
    /// makes sure only one T is built. Each closed generic type has its own static instance.
    /// </summary>
    public static T GetInstance() {
      if (instance != null) {
        return instance;
      }
      lock (instanceLock) {
        if (instance == null) {
          instance = new T();
        }
        return instance;
      }
    }
  }
}
