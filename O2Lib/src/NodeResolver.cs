/*
 * Resolves nodes through an INodeLookup: it follows link chains, binds arguments, walks name paths
 * and parent chains, collects methods through links, and evaluates expression strings against node
 * properties. Most walks go through GetNodeChain, which yields a start node and the successors
 * given by a function, cut at config.MaxLinkDepth so cyclic links still end. Bind and
 * ResolveMethod first settle on persistent link targets, then try each node along the Normal link
 * chain. Expression helpers parse text with Expression.Parse and evaluate it with Instance.Apply,
 * taking symbol values from node properties or from the Variables namespace node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Eval;
using FrozenLib.Threading;
using O2Lib.Components;
using O2Lib.Namespaces;

namespace O2Lib
{

	public class NodeResolver
	{

		/// <summary>
		/// Shared by all resolvers; Id locks on it, so id creation is serialized across instances.
		/// </summary>
		static readonly GlobalIdFactory idFactory = new GlobalIdFactory();

		public const string VariablesNamespace = "Variables";

		/// <summary>
		/// Id of the Variables node directly under the root, from which ExpandExpression reads its
		/// symbols.
		/// </summary>
		public static NodeId VariablesNamespaceId = NodeId.Root.CreateSubId(VariablesNamespace);

		readonly NodeMethodExtensions methods = NodeMethodExtensions.GetInstance();

		readonly NodePropertyExtensions properties = NodePropertyExtensions.GetInstance();

		string id;

		readonly INodeLookup lookup;

		readonly IBGThreads bg;

		/// <summary>
		/// MaxLinkDepth from this config bounds link chains, parent walks and the levels of method
		/// search.
		/// </summary>
		NodeResolverConfig config = new NodeResolverConfig();



		public NodeResolver(IBGThreads bg, INodeLookup lookup)
		{
			if (bg == null) { throw new ArgumentNullException("bg"); }
			if (lookup == null) { throw new ArgumentNullException("lookup"); }

			this.lookup = lookup;
			this.bg = bg;
		}



		public IBGThreads BG
		{
			get { return bg; }
		}

		public INodeLookup Lookup
		{
			get { return lookup; }
		}

		/// <summary>
		/// Assigns an id from the shared factory on first read, under its lock; every later read
		/// returns the same string.
		/// </summary>
		public string Id // ThreadSafe
		{
			get
			{
				lock (idFactory)
				{
					if (id == null)
					{
						id = idFactory.Create();
					}
					return id;
				}
			}
		}

		/// <summary>
		/// A null id yields null without reaching the lookup, so a missing link target can be
		/// passed straight in.
		/// </summary>
		public INode GetNodeById(NodeId id, DateTime time) // ThreadSafe
		{
			if (id == null) { return null; }
			return lookup.GetNodeById(id, time);
		}

		public INode GetNodeById(NodeId id) // ThreadSafe
		{
			return GetNodeById(id, DateTime.MinValue);
		}

		/// <summary>
		/// Resolves the node and each argument to their persistent link targets, then walks the
		/// node's Normal link chain and returns the first non-null Bind result. With no arguments
		/// the resolved node itself is returned. If nothing in the chain binds, the result is a
		/// BindNsNode over one argument row when useBindNs is set, otherwise null.
		/// </summary>
		public INode Bind(INode node, INode[] args, bool useBindNs) // ThreadSafe
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (args == null) { throw new ArgumentNullException("args"); }

			node = ResolvePersistentLink(node);

			if (args.Length == 0) { return node; }

			args = SelectList.Select(args, i => ResolvePersistentLink(i)).ToArray();

			foreach (INode chain in GetLinkChain(node, LinkLevels.Normal))
			{
				INode result = chain.Bind(this, args);
				if (result != null) { return result; }
			}

			if (useBindNs) { return new BindNsNode(this, node, new INode[][] { args }); }

			return null;
		}

		/// <summary>
		/// Applies the rows in order, each bound result becoming the node for the next row.
		/// Example: rows r0, r1, r2 where r1 fails with useBindNs set gives a BindNsNode over the
		/// r0 result with rows r1 and r2.
		/// </summary>
		public INode Bind(INode node, INode[][] argsList, bool useBindNs) // ThreadSafe
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (argsList == null) { throw new ArgumentNullException("argsList"); }

			node = ResolvePersistentLink(node);

			for (int i = 0; i < argsList.Length; i++)
			{
				INode result = Bind(node, argsList[i], false);

				if (result == null)
				{
					if (!useBindNs) { return null; }

					// Skip and ToArray build a new array, so resolving the rows below leaves the
					// caller's array unchanged; they are resolved here because the failed Bind
					// only resolved its own copy.
					argsList = argsList.Skip(i).ToArray();

					for (int ii = 0; ii < argsList.Length; ii++)
					{
						argsList[ii] = SelectList.Select(argsList[ii], iii => ResolvePersistentLink(iii)).ToArray();
					}

					return new BindNsNode(this, node, argsList);
				}
				node = result;
			}

			return node;
		}

		/// <summary>
		/// Example: node f with rows [x] and [y] gives f &lt; x y, while rows [x] and [y, z] give f
		/// &lt; x ... because a row not holding exactly one node ends the text.
		/// </summary>
		public string BindName(INode node, INode[][] arguments)
		{
			if (arguments.Length == 0) { return node.Name; }

			StringBuilder sb = new StringBuilder();

			sb.Append(node.Name);
			sb.Append(" <");

			foreach (INode[] argRow in arguments)
			{
				if (argRow.Length != 1) { return sb.ToString() + " ..."; }

				sb.Append(" ");
				sb.Append(argRow[0].Name);
			}
			return sb.ToString();
		}

		public IEnumerable<INode> GetNodeChain(INode node, // ThreadSafe
			Func<INode, NodeId> getNext)
		{
			return GetNodeChain(node, getNext, config.MaxLinkDepth);
		}

		/// <summary>
		/// As an iterator, these argument checks run only when enumeration starts.
		/// </summary>
		public IEnumerable<INode> GetNodeChain(INode node, // ThreadSafe
			Func<INode, NodeId> getNext, int depth)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (getNext == null) { throw new ArgumentNullException("getNext"); }
			if (depth < 0) { throw new ArgumentOutOfRangeException("depth"); }

			// Yields at most depth + 1 nodes: depth 0 yields only the start node, and getNext is
			// not called on the last node yielded. A next id that is null or has no node ends the
			// chain early.
			for (int i = 0; node != null; i++)
			{
				yield return node;

				if (i == depth) { break; }

				NodeId next = getNext(node);
				node = GetNodeById(next);
			}
		}

		public INode ResolveLink(INode node, LinkLevels level) // ThreadSafe
		{
			return ResolveLink(node, level, config.MaxLinkDepth);
		}

		/// <summary>
		/// Returns the last node of the chain, which is the node at the depth cut when links form a
		/// cycle.
		/// </summary>
		public INode ResolveLink(INode node, LinkLevels level, int depth) // ThreadSafe
		{
			foreach (INode chain in GetLinkChain(node, level, depth))
			{
				node = chain;
			}

			return node;
		}

		public IEnumerable<INode> GetLinkChain(INode node, LinkLevels level) // ThreadSafe
		{
			// Cut at MaxLinkDepth as in ResolveLink, so links that form a cycle still end.
			return GetLinkChain(node, level, config.MaxLinkDepth);
		}

		public IEnumerable<INode> GetLinkChain(INode node, // ThreadSafe
			LinkLevels level, int depth)
		{
			Func<INode, NodeId> getNext = i => NodeProperties.GetLinkTarget(i, level);
			return GetNodeChain(node, getNext, depth);
		}

		/// <summary>
		/// Follows Pure links and keeps the last node not marked temporary; if every node in the
		/// chain is temporary, the starting node is returned as it is.
		/// </summary>
		public INode ResolvePersistentLink(INode node)
		{
			INode result = node;
			foreach (INode chain in GetLinkChain(node, LinkLevels.Pure))
			{
				if (!NodeProperties.IsTemporary.GetValue(chain))
				{
					result = chain;
				}
			}
			return result;
		}

		public INodeFolder GetFolder(INode node, DateTime time) // ThreadSafe
		{
			// Heavy links are resolved first, so the folder comes from the final target rather
			// than from the link node.
			node = ResolveLink(node, LinkLevels.Heavy);
			return node.GetFolder(time);
		}

		public INode GetDeepNode(INode node, string path)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (path == null) { throw new ArgumentNullException("path"); }

			DateTime now = DateTime.UtcNow;

			// The whole path is tried as one name first, so a sub node whose name contains a slash
			// is still found.
			INode result = node.GetSubNodeByName(path, now);
			if (result != null) { return result; }

			int index = path.IndexOf('/');
			if (index == -1) { return null; }

			// Splits at the first slash and looks up the head in the node; if it is absent there,
			// moves to the node's Normal link target and tries again. A found head recurses with
			// the rest, so a/b/c finds a and then resolves b/c under it.
			do
			{
				INode sub = node.GetSubNodeByName(path.Substring(0, index), now);
				if (sub != null)
				{
					return GetDeepNode(sub, path.Substring(index + 1));
				}

				NodeId linkTarget = NodeProperties.GetLinkTarget(node, LinkLevels.Normal);
				node = GetNodeById(linkTarget);

			} while (node != null);

			return null;
		}

		public object GetDeepProperty(INode node, string path)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (path == null) { throw new ArgumentNullException("path"); }

			// Splits at the last @ whose tail holds no further @: x/y@Name gives node path x/y and
			// property Name, a@b@c gives a@b and c, and a path without @ reads the Value property.
			Regex pathPattern = new Regex("^(.*?)(@([^@]*)$)?$");
			Match m = pathPattern.Match(path);

			node = GetDeepNode(node, m.Groups[1].Value);
			if (node == null) { return null; }

			string propName;
			if (m.Groups[3].Success)
			{
				propName = m.Groups[3].Value;
			}
			else
			{
				propName = NodeProperties.Value.Name;
			}

			object result;
			// The TryResolve outcome is not checked; the out value is returned as set.
			NodeProperties.GetDef(propName).TryResolve(this, node, out result);

			return result;
		}

		public IEnumerable<INode> GetParentChain(INode node) // ThreadSafe
		{
			if (node == null) { throw new ArgumentNullException("node"); }

			int count = 0;
			NodeId id = node.Id;

			while (node != null)
			{
				// True when the node is the one its child named as parent (and for the start node).
				bool isMatchParent = id.Equals(node.Id);

				yield return node;

				id = node.Parent;
				if (id == null) { break; }
				// A step counts toward MaxLinkDepth only when the parent id is not shallower than
				// the current id, or when the lookup returned a node whose id differs from the
				// parent id asked for. Ordinary ascent is not counted, while cycles end after
				// MaxLinkDepth such steps.
				if (id.Depth >= node.Id.Depth || !isMatchParent)
				{
					count++;
					if (count >= config.MaxLinkDepth) { break; }
				}

				node = GetNodeById(id);
			}
		}

		/// <remarks>ThreadSafe</remarks>
		public NodeId GetUIParentId(INode node)
		{
			// A node marked as root reports no UI parent even when it has a Parent id.
			if (NodeProperties.IsRoot.GetValue(node)) { return null; }
			return node.Parent;
		}

		/// <remarks>ThreadSafe</remarks>
		public INode GetUIParent(INode node)
		{
			return GetNodeById(GetUIParentId(node));
		}

		/// <summary>
		/// Methods found from every node are gathered in node order and combined into one
		/// INodeMethod using the background threads. Gathering is eager, so exceptions from
		/// GetLinkMethods surface here.
		/// </summary>
		public INodeMethod ResolveMethod(INode[] nodes, string name, INode[][] arguments)
		{
			List<INodeMethod> methods = new List<INodeMethod>();
			foreach (INode node in nodes)
			{
				methods.AddRange(GetLinkMethods(node, name, arguments));
			}
			return OneByOneNodeMethods.Create(methods.ToArray(), bg);
		}

		public INodeMethod ResolveMethod(INode node, string name, INode[][] arguments)
		{
			INodeMethod[] methods = GetLinkMethods(node, name, arguments).ToArray();
			return OneByOneNodeMethods.Create(methods, bg);
		}

		/// <summary>
		/// The method with no arguments.
		/// </summary>
		public INodeMethod ResolveMethod(INode node, string name)
		{
			return ResolveMethod(node, name, new INode[0][]);
		}

		public INodeMethod ResolveMethod(INode[] nodes, NodeMethods.Def def, INode[][] arguments)
		{
			return ResolveMethod(nodes, def.Name, arguments);
		}

		public INodeMethod ResolveMethod(INode node, NodeMethods.Def def, INode[][] arguments)
		{
			return ResolveMethod(node, def.Name, arguments);
		}

		// 最終メソッドが見つかるまでリンクを辿り、見つかったメソッドを列挙する。
		public IEnumerable<INodeMethod> GetLinkMethods(INode node, string name, INode[][] arguments) // ThreadSafe
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (name == null) { throw new ArgumentNullException("name"); }

			// Breadth-first by link level: each pass empties current, and the link targets it
			// finds go to next for the following pass.
			Queue<INode> current = new Queue<INode>();
			Queue<INode> next = new Queue<INode>();
			current.Enqueue(node);

			for (int i = 0; i < config.MaxLinkDepth && current.Count != 0; i++)
			{
				while (current.Count != 0)
				{
					INode c = current.Dequeue();
					INodeMethod method = methods.GetNodeMethod(this, c, name, arguments);

					// A node that supplies the method yields it, and its links are not followed.
					if (method != null)
					{
						yield return method;
						continue;
					}

					NodeId[] links;
					// A node without the method but with links for this name sends every link
					// target to the next level, so one starting node can yield several methods.
					if (NodeMethods.LinkOf(name).TryGetValue(c, out links))
					{
						foreach (NodeId linkId in links)
						{
							INode link = lookup.GetNodeById(linkId, DateTime.MinValue);

							if (link == null)
							{
								throw new Exception(string.Format(
									"\"{0}\" のリンク先が存在しません。", NodeProperties.LocationFullName.Resolve(this, c)));
							}
							next.Enqueue(link);
						}
						continue;
					}

					// A node with neither the method nor links for this name ends the search with
					// an exception.
					throw new Exception(
						string.Format("\"{0}\" にメソッド {1} が存在しません。",
						NodeProperties.LocationFullName.Resolve(this, c), name));
				}

				// After the swap, current holds the next level and next is the emptied queue.
				BasicUtility.Swap(ref current, ref next);
			}

			// Nodes still pending after MaxLinkDepth levels mean the links went deeper than
			// allowed.
			if (current.Count != 0) { throw new Exception("リンクが深すぎます。"); }
		}

		/// <summary>value 中の式文字列を解析し、式変数をノードのプロパティ値に置き換えます。</summary>
		/// <param name="value">解析対象のバインド可能な文字列。</param>
		/// <param name="nodes">バインドするノードの列。</param>
		/// <returns>バインド結果。</returns>
		/// <remarks>ThreadSafe</remarks>
		public BindableString BindExpression(BindableString value, INode[] nodes)
		{
			// One resolver per node, by index. Each symbol of an expression is read as a property
			// of that node, with an empty symbol standing for the CommandLine property.
			BindableString.NameToValue[] binds = new BindableString.NameToValue[nodes.Length];

			for (int i = 0; i < binds.Length; i++)
			{
				INode node = nodes[i];

				binds[i] = GetApplyFunction(input =>
				{
					if (input == string.Empty) { input = NodeProperties.CommandLine.Name; }

					object result;
					NodeProperties.GetDef(input).TryResolve(this, node, out result);

					return result;
				});
			}

			return value.Bind(binds);
		}

		/// <param name="value">解析対象のバインド可能な文字列。</param>
		/// <returns>解析結果の文字列。</returns>
		/// <remarks>ThreadSafe</remarks>
		public string ExpandExpression(BindableString value)
		{
			// The Variables node is looked up once per call; if it is absent, every symbol
			// evaluates to null.
			INode variables = GetNodeById(VariablesNamespaceId);
			NameToValue symbolToValue = input =>
			{
				if (variables == null) { return null; }
				return GetDeepProperty(variables, input);
			};

			return value.Expand(GetApplyFunction(symbolToValue));
		}

		BindableString.NameToValue GetApplyFunction(NameToValue symbolToValue)
		{
			return input =>
			{
				// Blank or whitespace-only input becomes the CommandLine property name before
				// parsing.
				if (Regex.IsMatch(input, @"^\s*$"))
				{
					input = NodeProperties.CommandLine.Name;
				}

				Expression expression = Expression.Parse(input);

				object result = Instance.Apply(expression, symbolToValue);
				// A null evaluation stays null; any other result is converted with ToString.
				if (result == null) { return null; }

				return result.ToString();
			};
		}
	}

	public class NodeResolverConfig
	{
		public int MaxLinkDepth = 16;
	}
}
