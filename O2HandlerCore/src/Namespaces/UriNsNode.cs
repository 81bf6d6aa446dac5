/*
 * Node for a URI template kept as a BindableString and expanded through the resolver when needed.
 * Create derives the display name and the containing folder from the expanded URI, and Bind binds
 * arguments and then runs Create again. Open binds each argument row, expands the result and hands
 * the absolute URI to the shell. Link target and link level depend on whether the template still
 * waits for an argument.
 */
using System;
using System.Linq;
using System.Diagnostics;
using O2Handler.ContentNamespace;
using O2Lib;
using O2Lib.Namespaces;
using FrozenLib.Collections;

namespace O2Handler.Namespaces
{
	public class UriNsNode : NamedNodeBase
	{
		readonly NodeResolver resolver;
		readonly BindableString uri;

		#region class Factory: holder resolve redirect node
		public static UriNsNode Create(NodeResolver resolver, string bindableUri)
		{
			if (resolver == null)
				throw new ArgumentNullException("resolver");
			if (bindableUri == null)
				throw new ArgumentNullException("bindableUri");

			string uri = string.Empty;
			NodeId parent = UriNs.NamespaceId;
			var bindableString = new BindableString(bindableUri);

			// resolve holde  ".."
			try
			{
				uri = resolver.ExpandExpression(bindableString);
				if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
				{
					var absoluteUri = new Uri(uri);
					if (absoluteUri.Segments.Length >= 2)
					{
						var srcSegment = absoluteUri.Segments.Last();
						Uri holder;

						if (srcSegment.EndsWith("/"))
							holder = new Uri("..", UriKind.Relative);
						else
							holder = new Uri(".", UriKind.Relative);

						parent = UriNs.UriToNodeId(new Uri(absoluteUri, holder));
					}
				}
			}
			catch
			{
			}
			// Any failure above leaves the namespace root as parent and the name as far as it got,
			// which may be empty. The id is built from the unexpanded template.
			return new UriNsNode(resolver, parent, UriNs.NamespaceId.CreateSubId(bindableUri), bindableString, uri);
		}
		#endregion class Factory

		private UriNsNode(NodeResolver resolver, NodeId parent, NodeId id, BindableString uri, string name)
			: base(parent, id, name)
		{
			this.resolver = resolver;
			this.uri = uri;
		}

		#region INode methods

		override public INode Bind(NodeResolver resolver, INode[] nodes)
		{
			var srcUri = GetBindableUri();
			var destUri = resolver.BindExpression(srcUri, nodes);
			return UriNsNode.Create(resolver, destUri.ToString());
		}

		#endregion INode methods

		#region INode properties

		[NodeProperty]
		public NodeId LinkTarget
		{
			get
			{
				if (this.uri.IsNextArgumentUsed)
				{
					return InputBindNs.ToBindNodeId(this.Id);
				}
				else
				{
					var uri = new UriBuilder(Uri); uri.Fragment = null; // remove Fragment
					return ContentNs.BuildNodeId(UriNs.UriToNodeId(uri.Uri));
				}
			}
		}

		[NodeProperty]
		public LinkLevels LinkLevel
		{
			get
			{
				if (this.uri.IsNextArgumentUsed)
				{
					return LinkLevels.Base;
				}
				else
				{
					return LinkLevels.None;
				}
			}
		}

		#endregion

		#region INode properties: local accesser
		[NodeProperty]
		protected Uri Uri
		{
			get
			{
				// Expanded anew on each read, and a result that is not an absolute URI makes the
				// Uri constructor throw.
				return new Uri(resolver.ExpandExpression(GetBindableUri()));
			}
		}

		[NodeProperty]
		protected string LocationFullName
		{
			get
			{
				return Uri.ToString();
			}
		}

		[NodeProperty]
		protected string IconPath
		{
			get
			{
				Uri x = Uri;
				// Web URIs get the HTML icon pattern and file URIs their local path.
				switch (x.Scheme)
				{
					case "http":
					case "https":
						return "*.html";
					case "file":
						return x.LocalPath;
					default:
						return null;
				}
			}
		}
		#endregion

		#region commands

		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void Open(NodeResolver resolver, INode[][] nodes)
		{
			var bindableUri = GetBindableUri();

			// 完全Binding (現状 ただ一つ(或いは null)の binding 用argument)
			foreach (var arguments in nodes)
			{
				bindableUri = resolver.BindExpression(bindableUri, arguments);
			}

			// run
			Uri targetUri = new Uri(resolver.ExpandExpression(bindableUri));
			using (var process = new Process())
			{
				process.StartInfo.FileName = targetUri.AbsoluteUri; // ShellExecute: browser cmd etc...
				process.Start();
			}
		}
		#endregion

		#region private methods
		private BindableString GetBindableUri()
		{
			// keep file namd part full until Bind.
			return uri;
		}
		#endregion private methods
	}
}
