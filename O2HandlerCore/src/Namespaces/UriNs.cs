/*
 * Root of the Uri namespace, plus its module. Any non-empty name looked up under it becomes a
 * UriNsNode. The static helpers build ids as a single sub id of NamespaceId holding the URI text,
 * which ToBinableUri reads back from Name.
 */
using System;
using O2Lib;
using O2Lib.Namespaces;
using System.Diagnostics.CodeAnalysis;
using O2Handler.ContentNamespace;

namespace O2Handler.Namespaces
{
	public class UriNs : NsNodeBase, ISubNodeLookupByName
	{
		public const string Namespace = "Uri";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
		readonly NodeResolver resolver;

		public UriNs(NodeResolver resolver)
			: base(Namespace)
		{
			this.resolver = resolver;
		}

		INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
		{
			// An empty name yields no node.
			if (name == string.Empty)
				return null;

			return UriNsNode.Create(resolver, name);
		}

		#region UriToNodeId
		/// <summary>
		/// create node id as: UriNs://URI %符号化無し
		/// </summary>
		public static NodeId UriToNodeId(string uri)
		{
			// The plain string passes through BindableString.FromString first, so the id holds its
			// bindable form.
			return NamespaceId.CreateSubId(BindableString.FromString(uri).ToString());
		}

		/// <summary>
		/// create node id as: UriNs://URI %符号化無し
		/// </summary>
		public static NodeId UriToNodeId(Uri uri)
		{
			return NamespaceId.CreateSubId(uri.AbsoluteUri);
		}

		public static NodeId BinableUriToNodeId(string value)
		{
			// all binable && so bindable
			return NamespaceId.CreateSubId(value);
		}

		public static NodeId BinableUriToNodeId(BindableString value)
		{
			return NamespaceId.CreateSubId(value.ToString());
		}

		public static string ToBinableUri(NodeId value)
		{
			return value.Name;
		}
		#endregion
	}

	[NamespaceModule]
	public class UriNsModule : INamespaceModule
	{
		#region INamespaceModule メンバ

		public string Namespace
		{
			get { return UriNs.Namespace; }
		}

		public INode GetNode(IApplication app)
		{
			return new UriNs(app.Resolver);
		}

		#endregion
	}
}
