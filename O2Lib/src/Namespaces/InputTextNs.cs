/*
 * Exposes an input-text namespace whose child lookup builds a fresh node for any name, with no
 * check or cache. Each child reports its name as its input text and, when the name parses as an
 * absolute URI, as a Uri.
 */
using System;

namespace O2Lib.Namespaces
{
	[NamespaceModule]
	public class InputTextNs : NsNodeBase, ISubNodeLookupByName, ISubNodeLookupByNameId
	{
		public static readonly string Namespace = "InputText";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

		public InputTextNs() : base(Namespace)
		{ }

		[NodeProperty]
		public bool IsInputContext
		{
			get { return true; }
		}

		INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
		{
			return new InputTextNsNode(name);
		}
	}

	public sealed class InputTextNsNode : NamedNodeBase, INode
	{
		public InputTextNsNode(string name) : base(InputTextNs.NamespaceId, name)
		{ }

		[NodeProperty]
		public string InputText
		{
			get { return Name; }
		}

		[NodeProperty]
		public Uri Uri
		{
			get
			{
				Uri result;
				// TryCreate leaves result null when the name is not an absolute URI, so the
				// property is null in that case.
				Uri.TryCreate(Name, UriKind.Absolute, out result);
				return result;
			}
		}
	}
}
