/*
 * Declares the interfaces that modules implement: string-array conversion, root nodes per
 * namespace, node methods and properties looked up by name, and full-name parsing. Modules are
 * identified by a Guid, and are matched either by namespace lists or by a name Regex with a
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FrozenLib;
using System.Web;

namespace O2Lib
{
    public interface IKanziToYomi
    {
        int MinCacheCount { get; set; }
        string[] ToYomi(string[] inputs);
    }

    public interface IFromIdModule
    {
        Guid Id { get;  }
        string[] Namespaces { get; }
    }

    public interface INamespaceModule
    {
        string Namespace { get; }
        INode GetNode(IApplication app);
    }

    public interface INodeMethodExtension : IFromIdModule
    {
        /// <summary>
        /// Arguments arrive as a jagged INode array, together with the resolver.
        /// </summary>
        INodeMethod GetNodeMethod(NodeResolver resolver, INode node, string name, INode[][] arguments);
        string[] MethodNames { get; }
    }
    internal interface INodeMethodHelper
    {
        INodeMethod GetMethod(NodeResolver resolver, INode node, object target, string name, INode[][] args);
        NodeId[] GetMethodLink(object target, string name);
        IEnumerable<INode> GetMethodNodes(NodeId parent, object target);
    }
    public interface INodePropertyExtension : IFromIdModule
    {
        /// <summary>
        /// Returns whether the named property was found and passes its value out.
        /// </summary>
        bool GetNodeProperty(INode node, string name, out object value);
        string[] PropertyNames { get; }
    }
    internal interface INodePropertyHelper
    {
        bool GetProperty(object target, string name, out object value);
        IEnumerable<INode> GetPropertyNodes(NodeId id, object target);
    }
    public interface IFromNameModule
    {
        Guid Id { get; }
        double Priority { get; }
        Regex Name { get; }
    }
    public interface IFullNameParser : IFromNameModule
    {
        NodeId ParseFullName(string fullName);
    }
}
