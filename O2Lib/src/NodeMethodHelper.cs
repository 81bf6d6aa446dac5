/*
 * Turns methods marked with NodeMethodAttribute into invocable node methods. The generic
 * NodeMethodHelper<T> scans a type once by reflection, builds a NodeMethodDef per marked method,
 * groups them by name into NodeMethodDefs and keeps them in a name table. The static
 * NodeMethodHelper finds that cached instance for a target's runtime type and forwards method,
 * link and child-node requests to it. At call time each def's ParameterBuilder converts node
 * argument arrays into CLR parameters, and ToNodeMethod invokes or wraps the method according to
 * its mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FrozenLib.Collections;
using System.Reflection;

namespace O2Lib
{
	public static class NodeMethodHelper
	{
		#region NodeProperty用

		/// <summary>
		/// Reflection reaches the static GetInstance of the closed generic type; the per-type
		/// helper itself is built once by its static field initializer, but MakeGenericType and
		/// Invoke run on every call.
		/// </summary>
		static INodeMethodHelper GetInstance(Type type)
		{
			// メソッドへのリンクは、親ノードのアタッチ等にも提供される必要があるので、ジェネリックスを用いて静的クラスにキャッシュする
			var cacheType = typeof(NodeMethodHelper<>).MakeGenericType(type);
			var method = cacheType.GetMethod("GetInstance");
			return (INodeMethodHelper)method.Invoke(null, null);
		}

		public static INodeMethod GetMethod(NodeResolver resolver, INode node, object target, string name, INode[][] arguments)
		{
			// Dispatch uses target's runtime type, so target must not be null.
			var instance = GetInstance(target.GetType());
			return instance.GetMethod(resolver, node, target, name, arguments);
		}

		public static NodeId[] GetMethodLink(object target, string name)
		{
			var instance = GetInstance(target.GetType());
			return instance.GetMethodLink(target, name);
		}

		/// <summary>
		/// Only names with the "MethodLink:" prefix are handled, e.g. "MethodLink:Open" asks the
		/// group "Open" for link ids; false with value null is returned when the prefix is missing
		/// or no Link-mode def yields ids.
		/// </summary>
		public static bool GetMethodLinkProperty(object target, string name, out object value)
		{
			value = null;
			if (!name.StartsWith("MethodLink:"))
				return false;
			name = name.Substring("MethodLink:".Length);

			var ret = GetMethodLink(target, name);
			if (ret == null)
				return false;
			value = ret;
			return true;
		}

		public static IEnumerable<INode> GetMethodNodes(NodeId parent, object target)
		{
			var instance = GetInstance(target.GetType());
			return instance.GetMethodNodes(parent, target);
		}

		#endregion

		#region NodeMethodAttribute用

		/// <summary>
		/// Tries to turn one argument's node array into a CLR value; false means the argument does
		/// not fit.
		/// </summary>
		delegate bool ArgumentConverter(INode[] input, out object output);

		struct ArgumentDef
		{
			readonly ArgumentConverter convert;
			readonly Type outputType;

			public ArgumentDef(Type outputType, ArgumentConverter convert)
			{
				this.outputType = outputType;
				this.convert = convert;
			}

			public Type OutputType
			{
				get { return outputType; }
			}

			/// <summary>
			/// The converted value must also be assignable to the parameter type; null passes for
			/// any type.
			/// </summary>
			public bool Convert(INode[] input, out object output)
			{
				if (!convert(input, out output))
					return false;
				return (output == null) || outputType.IsAssignableFrom(output.GetType());
			}

			/// <summary>
			/// Takes the first entry whose output type accepts t and rebinds it to t itself, so a
			/// parameter declared as a type implementing INode uses the INode converter, and
			/// Convert then rejects a node that is not of that type.
			/// </summary>
			public static ArgumentDef? FindByType(Type t)
			{
				foreach (var i in argumentDefs)
					if (i.OutputType.IsAssignableFrom(t))
						return new ArgumentDef(t, i.convert);
				return null;
			}
		}

		/// <summary>
		/// Order matters because FindByType takes the first match.
		/// </summary>
		static readonly ArgumentDef[] argumentDefs = new ArgumentDef[]
		{
			new ArgumentDef(typeof(INode[]), ArgumentConverter_INodes),
			new ArgumentDef(typeof(INode), ArgumentConverter_INode),
			new ArgumentDef(typeof(string), ArgumentConverter_InputText),
		};

		private static bool ArgumentConverter_INodes(INode[] input, out object output)
		{
			output = input;
			return true;
		}
		/// <summary>
		/// Succeeds only for exactly one node; zero or several nodes fail.
		/// </summary>
		private static bool ArgumentConverter_INode(INode[] input, out object output)
		{
			if (input.Length == 1)
			{
				output = input[0];
				return true;
			}
			output = null;
			return false;
		}
		/// <summary>
		/// Reads the InputText property of the single node, failing on any other count or when
		/// TryGetValue returns false.
		/// </summary>
		private static bool ArgumentConverter_InputText(INode[] input, out object output)
		{
			if (input.Length == 1)
				return ((NodeProperties.IDef)NodeProperties.InputText).TryGetValue(input[0], out output);
			output = null;
			return false;
		}

		/// <summary>
		/// Builds the reflection parameter array from node arguments; false means the argument
		/// shape does not fit the method.
		/// </summary>
		internal delegate bool ParameterBuilder(NodeResolver resolver, INode[][] arguments, out object[] parameters);

		/// <summary>
		/// Chooses a builder in this order: no parameters, resolver only, optional resolver plus
		/// one INode[][] taking the raw arguments, otherwise one converter per parameter. Returns
		/// null when some parameter type has no converter.
		/// </summary>
		internal static ParameterBuilder GetParameterBuilder(ParameterInfo[] paramList)
		{
			ParameterBuilder result = null;

			if (paramList.Length == 0)
			{
				// The no-parameter and resolver-only builders are created lazily, shared through
				// static fields, and accept only an empty argument list.
				if (noParameterBuilder == null)
					noParameterBuilder = (NodeResolver resolver, INode[][] arguments, out object[] parameters) =>
					{
						parameters = new object[0];
						return (arguments.Length == 0);
					};
				return noParameterBuilder;
			}
			
			bool useNodeResolver = (paramList[0].ParameterType == typeof(NodeResolver));
			if (useNodeResolver && (paramList.Length == 1))
			{
				if (resolverOnlyBuilder == null)
					resolverOnlyBuilder = (NodeResolver resolver, INode[][] arguments, out object[] parameters) =>
					{
						parameters = new object[] { resolver };
						return (arguments.Length == 0);
					};
				return resolverOnlyBuilder;
			}

			int argumentOffset = (useNodeResolver) ? 1 : 0;
			// result is still null here, so a new pass-through builder is made; it accepts any
			// argument count.
			if ((paramList.Length == argumentOffset + 1) && ((paramList[argumentOffset].ParameterType == typeof(INode[][]))))
			{
				if (result == null)
					result = (NodeResolver resolver, INode[][] arguments, out object[] parameters) =>
					{
						var temp = new List<object>();
						if (useNodeResolver)
							temp.Add(resolver);
						temp.Add(arguments);
						parameters = temp.ToArray();
						return true;
					};
				return result;
			}

			// Each parameter after the optional leading resolver needs a converter.
			var defs = new List<ArgumentDef>();
			for (; argumentOffset < paramList.Length; argumentOffset++)
			{
				var t = paramList[argumentOffset].ParameterType;
				var def = ArgumentDef.FindByType(t);

				if (!def.HasValue)
					return null;
				defs.Add(def.Value);
			}
			// The resolver is not a node argument, e.g. (NodeResolver, string, INode) expects 2
			// arguments, converted by the string and then the INode entries.
			int argumentsLength = paramList.Length;
			if (useNodeResolver)
				argumentsLength--;
			result = (NodeResolver resolver, INode[][] arguments, out object[] parameters) =>
			{
				parameters = null;
				// A count mismatch fails before the loop, which keeps defs[i] in range.
				if (argumentsLength != arguments.Length)
					return false;
				var temp = new List<object>();
				if (useNodeResolver)
					temp.Add(resolver);
				for (int i = 0; i < arguments.Length; i++)
				{
					object value;
					if (!defs[i].Convert(arguments[i], out value))
						return false;
					temp.Add(value);
				}
				parameters = temp.ToArray();
				return true;
			};
			return result;
		}

		static ParameterBuilder noParameterBuilder;
		static ParameterBuilder resolverOnlyBuilder;

		/// <summary>
		/// Checks a method's declared return type against its mode; SyncMethod and every mode not
		/// listed, including AsyncMethod, accept any type.
		/// </summary>
		internal static bool IsValidReturnType(NodeMethodModes mode, Type type)
		{
			switch (mode)
			{
				case NodeMethodModes.MethodFactory:
					return (type == typeof(INodeMethod));

				case NodeMethodModes.Link:
					return (type == typeof(NodeId[])) || (type == typeof(NodeId));

				case NodeMethodModes.SyncActionFactory:
				case NodeMethodModes.AsyncActionFactory:
					return (type == typeof(Action));

				case NodeMethodModes.SyncMethod:
				default:
					return true;
			}
		}

		/// <summary>
		/// MethodFactory returns the method's own INodeMethod; the Sync/AsyncMethod modes defer the
		/// call into an Action, while the ActionFactory modes invoke now to obtain the Action. Any
		/// other mode, or a factory that returns a null Action, yields null. Edit modes come from
		/// the registered definition for name.
		/// </summary>
		internal static INodeMethod ToNodeMethod(NodeMethodModes mode, INode node, object target, MethodInfo method, string name, object[] parameters)
		{
			Action action = null;

			switch (mode)
			{
				case NodeMethodModes.MethodFactory:
					return (INodeMethod)method.Invoke(target, parameters);

				case NodeMethodModes.SyncMethod:
				case NodeMethodModes.AsyncMethod:
					if (action == null)
						action = () => method.Invoke(target, parameters);
					break;

				case NodeMethodModes.SyncActionFactory:
				case NodeMethodModes.AsyncActionFactory:
					action = (Action)method.Invoke(target, parameters);
					break;
			}

			if (action == null)
				return null;
			// Only the two Async modes mark the wrapper asynchronous.
			bool isAsync = ((mode == NodeMethodModes.AsyncMethod) || (mode == NodeMethodModes.AsyncActionFactory));
			return new NodeMethod(action, isAsync, NodeMethods.GetDef(name).EditModes, node);
		}

		#endregion
	}

	// NodeMethodAttributeが用いられたメソッドの情報をクラスごとにキャッシュする
	internal sealed class NodeMethodHelper<T> : INodeMethodHelper
	{
		/// <summary>
		/// Initialized once per closed type T, so the reflection scan in the constructor runs once
		/// per type.
		/// </summary>
		static readonly NodeMethodHelper<T> instance = new NodeMethodHelper<T>();

		readonly Dictionary<string, NodeMethodDefs> table;

		NodeMethodHelper()
		{
			var list = new List<NodeMethodDef>();
			// Static and instance methods, public and non-public, are all scanned.
			var bindFlags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
 			foreach (var i in typeof(T).GetMethods(bindFlags))
 			{
 				var m = NodeMethodDef.Create(i);
 				if (m.HasValue)
					list.Add(m.Value);
 			}
			// Sorting by ordinal name places same-named defs next to each other before grouping
			// into one NodeMethodDefs per name.
			list.Sort(NodeMethodDef.CompareByName);

			table = new Dictionary<string,NodeMethodDefs>();
			foreach (var i in ListAlgorithm.GroupBy(list, NodeMethodDef.EqualsByName))
			{
				var def = new NodeMethodDefs(i);
				table.Add(def.Name, def);
			}
		}

		public static INodeMethodHelper GetInstance()
		{
			return instance;
		}

		public INodeMethod GetMethod(NodeResolver resolver, INode node, object target, string name, INode[][] args)
		{
			NodeMethodDefs defs;
			if (!table.TryGetValue(name, out defs))
				return null;
			return defs.GetMethod(resolver, node, target, args);
		}

		public NodeId[] GetMethodLink(object target, string name)
		{
			NodeMethodDefs defs;
			if (!table.TryGetValue(name, out defs))
				return null;
			return defs.GetMethodLink(target);
		}

		/// <summary>
		/// Yields one NodeMethodNode per method name under parent, each bound to target.
		/// </summary>
		public IEnumerable<INode> GetMethodNodes(NodeId parent, object target)
		{
			foreach (var i in table.Values)
				yield return new NodeMethodNode(parent, i, target);
		}
	}

	internal struct NodeMethodDef
	{
		/// <summary>
		/// Returns null for methods without NodeMethodAttribute. When the attribute gives no name,
		/// the method's own name must be registered with NodeMethods or creation throws; an
		/// explicit name is not checked.
		/// </summary>
		public static NodeMethodDef? Create(MethodInfo method)
		{
			var attrs = method.GetCustomAttributes(typeof(NodeMethodAttribute), false);
			if (attrs.Length == 0)
				return null;
			var attr = (NodeMethodAttribute)attrs[0];
			var name = attr.Name ?? method.Name;
			if (attr.Name == null)
				if (!NodeMethods.IsRegisteredMethod(name))
					throw new Exception(string.Format("メソッド {0} は登録されていません。", name));
			return new NodeMethodDef(name, method, attr);
		}

		readonly string name;
		readonly NodeMethodAttribute attribute;
		readonly MethodInfo method;
		readonly NodeMethodHelper.ParameterBuilder builder;

		NodeMethodDef(string name, MethodInfo method, NodeMethodAttribute attribute)
		{
			this.name = name;
			this.method = method;
			this.attribute = attribute;

			// Definition errors throw here, while the type's helper is being built: a return type
			// that does not fit the mode, a Link method with parameters, or a parameter list no
			// builder can handle.
			if (!NodeMethodHelper.IsValidReturnType(attribute.MethodMode, method.ReturnType))
				throw new Exception("戻り値の型が不正です。");
			if (attribute.MethodMode == NodeMethodModes.Link)
			{
				if (method.GetParameters().Length > 0)
					throw new Exception();
				builder = null;
			}
			else
			{
				builder = NodeMethodHelper.GetParameterBuilder(method.GetParameters());
				if (builder == null)
					throw new Exception();
			}
		}

		public string Name
		{
			get { return name; }
		}
		
		public INodeMethod GetMethod(NodeResolver resolver, INode node, object target, INode[][] arguments)
		{
			object[] outParam = null;
			// Link defs have no builder and skip this step, leaving outParam null, and
			// ToNodeMethod then returns null for them; other defs return null when the arguments
			// do not fit.
			if ((attribute.MethodMode != NodeMethodModes.Link) && (!builder(resolver, arguments, out outParam)))
				return null;
			return NodeMethodHelper.ToNodeMethod(attribute.MethodMode, node, target, method, name, outParam);
		}

		public NodeId[] GetMethodLink(object target)
		{
			if (attribute.MethodMode != NodeMethodModes.Link)
				return null;
			// Invoked without parameters, which the constructor guarantees for Link mode; a single
			// NodeId becomes a one-element array, and any other value gives null.
			var value = method.Invoke(target, null);
			var id = value as NodeId;
			if (id != null)
				return new NodeId[] { id };
			var ids = value as NodeId[];
			if (ids != null)
				return ids;
			return null;
		}

		public static int CompareByName(NodeMethodDef l, NodeMethodDef r)
		{
			return string.CompareOrdinal(l.Name, r.Name);
		}
		public static bool EqualsByName(NodeMethodDef l, NodeMethodDef r)
		{
			return l.Name == r.Name;
		}
	}
}
