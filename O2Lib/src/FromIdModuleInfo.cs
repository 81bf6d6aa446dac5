/*
 * Describes extension modules for lookup. The attribute marks node-method extension classes,
 * FromIdModuleInfo copies a module's id and namespace list, and NodeMethodExtensionInfo adds the
 * method names used to filter modules by the requested name.
 */
using System;
using FrozenLib;

namespace O2Lib {
  [AttributeUsage(AttributeTargets.Class)]
  public class NodeMethodExtensionAttribute : Attribute {
  }

  public class FromIdModuleInfo<T> : ValueClass<T> where T : FromIdModuleInfo<T>, new() {
    public Guid Id;
    public string[] Namespaces;

    protected static T New(IFromIdModule module) {
      if (module == null) {
        throw new ArgumentNullException("module");
      }
      // The new() constraint lets the base build the concrete info type, which Create then fills
      // in further.
      var info = new T();
      info.Id = module.Id;
      info.Namespaces = module.Namespaces;
      return info;
    }
  }

  public class NodeMethodExtensionInfo : FromIdModuleInfo<NodeMethodExtensionInfo> {
    public string[] MethodNames;

    public static NodeMethodExtensionInfo Create(INodeMethodExtension module) {
      var info = New(module);
      info.MethodNames = module.MethodNames;
      return info;
    }
  }
}
