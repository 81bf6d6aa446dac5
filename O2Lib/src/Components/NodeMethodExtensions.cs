/*
 * Resolves a named method on a node. It asks, in module order, the extension modules that declare
 * that name for the node's namespace, and falls back to the node's own GetMethod when none of them
 * returns a method.
 */
using System;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib;

namespace O2Lib.Components {
  public class NodeMethodExtensions : FromIDModules<NodeMethodExtensions, INodeMethodExtension, NodeMethodExtensionInfo> {
    public NodeMethodExtensions()
      : base(typeof(NodeMethodExtensionAttribute), NodeMethodExtensionInfo.Create) {
    }

    public INodeMethod GetNodeMethod(
      NodeResolver resolver,
      INode node,
      string name,
      INode[][] arguments
    ) {
      foreach (var item in GetModules(node.Id, info => Array.IndexOf(info.MethodNames, name) != -1)) {
        var method = item.GetNodeMethod(resolver, node, name, arguments);
        // The first non-null method wins; later modules are not asked.
        if (method != null) {
          return method;
        }
      }
      return node.GetMethod(resolver, name, arguments);
    }
  }
}
