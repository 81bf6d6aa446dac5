/*
 * Turns the attributed methods of a subclass into named node properties and node methods, found by
 * reflection. The constructor walks from the runtime type up through its bases and wraps each
 * method marked ExtendedNodeProperty or ExtendedNodeMethod in a getter. It also gathers the
 * namespaces those getters accept, where null stands for any namespace. GetNodeProperty and
 * GetNodeMethod then try the getters whose name and namespace match, in that order, and return the
 * first that succeeds. TRACE is defined so the Trace.Fail calls for unregistered names are
 * compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;

namespace O2Lib
{
	public class NodeExtensionBase
	{
		string[] nsList;
		string[] propertyNames;
		string[] methodNames;

		NodeMethodGetter[] methods;
		NodePropertyGetter[] properties;

		protected NodeExtensionBase()
		{
			var bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

			var methodList = new List<NodeMethodGetter>();
			var propertyList = new List<NodePropertyGetter>();
			var nsListBuilder = new NsListBuilder();

			// Starting at the most-derived type puts a subclass's getters ahead of its base's, so
			// lookups try them first; the DeclaringType test keeps an inherited method from being
			// added again at each level.
			for (var type = this.GetType(); type != null; type = type.BaseType)
			{
				foreach (var method in type.GetMethods(bindingFlags))
				{
					if (method.DeclaringType == type)
					{
						// The two Create calls split by attribute: a property attribute or a
						// Link-mode method attribute gives a property getter, any other method
						// attribute gives a method getter, and a method with neither gives null
						// from both.
						var methodGetter = NodeMethodGetter.Create(this, method);
						if (methodGetter != null)
							methodList.Add(methodGetter);

						var propertyGetter = NodePropertyGetter.Create(this, method);
						if (propertyGetter != null)
							propertyList.Add(propertyGetter);
					}
				}

				// A class-level Any attribute clears the builder, so the whole extension reports
				// null Namespaces whatever else is added.
				foreach (var attribute in type.GetCustomAttributes(typeof(NodeExtensionNamespaceAnyAttribute), false))
				{
					nsListBuilder.AddAny();
				}

				foreach (var attribute in type.GetCustomAttributes(typeof(NodeExtensionNamespaceAttribute), false))
				{
					var _attribute = (NodeExtensionNamespaceAttribute)attribute;
					nsListBuilder.Add(_attribute.Namespace);
				}
			}

			this.methods = methodList.ToArray();
			this.properties = propertyList.ToArray();
			this.propertyNames = ToNames(propertyList);
			this.methodNames = ToNames(methodList);

			// Getter namespaces are merged after the class attributes; a single getter whose
			// namespaces are null (Any) also makes the overall list null.
			foreach(var method in methodList)
				nsListBuilder.AddNsList(method.Namespaces);
			
			foreach(var property in propertyList)
				nsListBuilder.AddNsList(property.Namespaces);

			this.nsList = nsListBuilder.GetNsList();
		}

		public string[] Namespaces
		{
			get { return this.nsList; }
		}

		public string[] PropertyNames
		{
			get
			{
				// Built again on each call and deduplicated because several getters can share one
				// name.
				var set = new HashSet<string>();

				foreach (var getter in this.properties)
					set.Add(getter.Name);

				return set.ToArray();
			}
		}

		public string[] MethodNames
		{
			get { return this.methodNames; }
		}

		/// <summary>
		/// Collects namespace names, with a null table meaning any namespace; once AddAny runs it
		/// never returns to a concrete list. Example: Add("a"), AddAny(), Add("b") makes
		/// GetNsList() return null.
		/// </summary>
		class NsListBuilder
		{
			HashSet<string> table = new HashSet<string>();

			public NsListBuilder()
			{
			}

			public void Add(string ns)
			{
				if (this.table == null)
					return;

				table.Add(ns);
			}

			public void AddNsList(string[] nsList)
			{
				if (nsList == null)
				{
					this.AddAny();
					return;
				}

				// After AddAny, further lists are ignored as in Add.
				if (this.table == null)
					return;

				table.UnionWith(nsList);
			}

			public void AddAny()
			{
				this.table = null;
			}

			public string[] GetNsList()
			{
				if (this.table != null)
					return this.table.ToArray();

				return null;
			}
		}

		abstract class GetterBase
		{
			string[] nsList;

			protected GetterBase(MethodInfo method)
			{
				this.nsList = ToNsList(method);
			}

			public abstract string Name { get; }

			public string[] Namespaces
			{
				get { return this.nsList; }
			}

			public bool IsNamespaceSupported(INode node)
			{
				if (this.Namespaces == null)
					return true;

				var ns = node.Id.Namespace;
				return (Array.IndexOf(this.Namespaces, ns) != -1);
			}

			/// <summary>
			/// Returns null when the method or its declaring class carries the Any attribute;
			/// otherwise it returns the union of namespace attributes on the method and on the
			/// declaring class and its bases. With no such attributes the result is an empty array,
			/// which IsNsSupported matches against no node.
			/// </summary>
			private static string[] ToNsList(MethodInfo method)
			{
				var type = method.DeclaringType;

				NodeExtensionNamespaceAnyAttribute attrAny;
				if (GetAttributeOf(method, out attrAny) || GetAttributeOf(type, out attrAny))
					return null;

				var table = new HashSet<String>();
				var attrType = typeof(NodeExtensionNamespaceAttribute);

				foreach (NodeExtensionNamespaceAttribute attr in method.GetCustomAttributes(attrType, false))
					table.Add(attr.Namespace);

				foreach (NodeExtensionNamespaceAttribute attr in type.GetCustomAttributes(attrType, true))
					table.Add(attr.Namespace);

				return table.ToArray();
			}

			/// <summary>
			/// Looks only at attributes declared directly on the member and takes the first when
			/// several are present.
			/// </summary>
			protected static bool GetAttributeOf<T>(MemberInfo member, out T value) where T : Attribute
			{
				var list = member.GetCustomAttributes(typeof(T), false);

				if (list.Length == 0)
				{
					value = null;
					return false;
				}

				value = (T)list[0];
				return true;
			}
		}

		class NodePropertyGetter : GetterBase
		{

			string name;
			bool allowNull;

			NodeExtensionBase owner;
			MethodInfo method;
			Type valueType;
			Type nodeType;
			delegate bool GetValueFunction(INode node, out object value);
			GetValueFunction getValue;
			Converter<object, object> converter;


			/// <summary>
			/// The property attribute is checked first, so it wins if a method carries both it and
			/// a Link-mode method attribute.
			/// </summary>
			public static NodePropertyGetter Create(NodeExtensionBase owner, MethodInfo method)
			{
				{
					ExtendedNodePropertyAttribute attr;
					if (GetAttributeOf(method, out attr))
						return new NodePropertyGetter(owner, method, attr);
				}

				{
					ExtendedNodeMethodAttribute attr;
					if (GetAttributeOf(method, out attr) && attr.Mode == NodeMethodModes.Link)
						return new NodePropertyGetter(owner, method, attr);
				}

				return null;
			}

			private NodePropertyGetter(NodeExtensionBase owner, MethodInfo method, ExtendedNodePropertyAttribute attribute)
				: this(owner, method, attribute.AllowNull)
			{
				// The chained constructor has already set valueType from the signature, and
				// GetName needs it for its registration check.
				this.name = attribute.GetName(method.Name, this.valueType);
				this.converter = o => o;
			}


			private NodePropertyGetter(NodeExtensionBase owner, MethodInfo method, ExtendedNodeMethodAttribute attribute)
				: this(owner, method, false)
			{
				// A Link-mode method is exposed as a property under the link prefix, e.g. a method
				// named Open becomes "MethodLink:Open", and its value is normalised to a NodeId
				// array.
				this.name = NodeMethods.LinkNameOf(attribute.GetName(method.Name));
				this.converter = GetMethodLinkConverter(this.valueType);

				if (converter == null)
					throw new Exception("値の型が不正です。");
			}

			/// <summary>
			/// A single NodeId is wrapped into a one-element array and a NodeId array passes
			/// through; any other type returns null and the caller throws.
			/// </summary>
			private static Converter<object, object> GetMethodLinkConverter(Type valueType)
			{
				if (valueType == typeof(NodeId))
					return o => (o == null) ? null : new[] { (NodeId)o };

				if (valueType == typeof(NodeId[]))
					return o => o;

				return null;
			}


			/// <summary>
			/// Supports two signatures: (node) returning the value, or (node, out value) returning
			/// bool to say whether a value exists. The value type must fit the type NodeProperties
			/// gives for the method's name, and the first parameter must be an INode type.
			/// </summary>
			private NodePropertyGetter(NodeExtensionBase owner, MethodInfo method, bool allowNull) : base(method)
			{
				this.owner = owner;
				this.method = method;
				this.allowNull = allowNull;

				var args = method.GetParameters();
				switch (args.Length)
				{
					case 1:
						{
							this.valueType = method.ReturnType;
							this.getValue = (INode node, out object value) =>
							{
								var _args = new object[] { node };
								// Invoked on the owner instance; this one-parameter form always
								// reports success.
								value = method.Invoke(owner, _args);
								return true;
							};
						}
						break;

					case 2:
						{
							var arg = args[1];
							if (!arg.IsOut)
								throw new Exception("第一引数はOut引数でなければなりません。");

							this.valueType = arg.ParameterType.GetElementType();

							if (method.ReturnType != typeof(bool))
								throw new Exception("戻り値はboolでなければなりません。");

							this.getValue = (INode node, out object value) =>
							{
								var _args = new object[] { node, null };
								var ret = (bool)method.Invoke(owner, _args);
								// Invoke writes the out argument back into the array slot, so it
								// is read from there.
								value = _args[1];
								return ret;
							};
						}
						break;

					default:
						throw new Exception("引数は1つ、又は2つでなければなりません。");
				}

				NodeProperties.IDef def = NodeProperties.GetDef(method.Name);
				if (!def.Type.IsAssignableFrom(this.valueType))
					throw new Exception(String.Format("値の型は{0}を実装する必要があります。", def.Type));


				// Kept so GetNodeProperty can skip nodes of other concrete types instead of
				// failing inside Invoke.
				this.nodeType = args[0].ParameterType;
				if (!typeof(INode).IsAssignableFrom(this.nodeType))
					throw new Exception("第一引数はINodeを実装する必要があります。");
			}


			public override string Name
			{
				get { return name; }
			}

			/// <summary>
			/// Returns false for a node of the wrong type, when the method reports no value, or
			/// when the value is null and nulls are not allowed; otherwise it stores the converted
			/// value.
			/// </summary>
			public bool GetNodeProperty(INode node, out object value)
			{
				value = null;

				if (!this.nodeType.IsAssignableFrom(node.GetType()))
					return false;

				if (!this.getValue(node, out value))
					return false;

				if (!this.allowNull && value == null)
					return false;

				value = this.converter(value);
				return true;
			}
		}


		class NodeMethodGetter : GetterBase
		{
			string name;
			NodeMethodModes mode;

			MethodInfo method;
			Type nodeType;
			NodeMethodHelper.ParameterBuilder builder;


			public static NodeMethodGetter Create(NodeExtensionBase owner, MethodInfo method)
			{
				ExtendedNodeMethodAttribute attr;
				if (!GetAttributeOf(method, out attr) || attr.Mode == NodeMethodModes.Link)
					return null;

				return new NodeMethodGetter(owner, method, attr);
			}

			/// <summary>
			/// The first parameter receives the node and must implement INode. The remaining
			/// parameters go to a builder from NodeMethodHelper that fills them from the call
			/// arguments later, and the return type must suit the mode.
			/// </summary>
			private NodeMethodGetter(NodeExtensionBase owner, MethodInfo method, ExtendedNodeMethodAttribute attribute) : base(method)
			{
				var args = method.GetParameters();

				this.name = attribute.GetName(method.Name);
				this.method = method;
				// Null for a method with no parameters, which the length check below rejects.
				this.nodeType = args.Length != 0 ? args[0].ParameterType : null;
				this.mode = attribute.Mode;

				if (!NodeMethodHelper.IsValidReturnType(this.mode, method.ReturnType))
					throw new Exception("戻り値の型が不正です。");

				if (args.Length == 0 || !typeof(INode).IsAssignableFrom(this.nodeType))
					throw new ArgumentException("第一引数はINodeを実装する必要があります。");

				this.builder = NodeMethodHelper.GetParameterBuilder(args.Skip(1).ToArray());
				if (this.builder == null)
					throw new Exception("引数の型が不正です。");
			}


			public override string Name
			{
				get { return this.name; }
			}


			/// <summary>
			/// Returns null when the node type does not fit or the builder cannot produce
			/// arguments, so the caller moves on to the next getter with that name. Example: if the
			/// builder yields a and b, the argument array becomes (node, a, b).
			/// </summary>
			public INodeMethod GetNodeMethod(NodeExtensionBase owner, NodeResolver resolver, INode node, INode[][] arguments)
			{
				if (!this.nodeType.IsAssignableFrom(node.GetType()))
					return null;

				object[] _args;
				if(!this.builder(resolver, arguments, out _args))
					return null;

				var args = new object[_args.Length + 1];
				args[0] = node;
				for (int i = 0; i < _args.Length; i++)
					args[i + 1] = _args[i];

				return NodeMethodHelper.ToNodeMethod(this.mode, node, owner, method, this.Name, args);
			}
		}

		/// <summary>
		/// Several getters may share a name; the first that accepts the node's namespace and type
		/// and returns a value wins, in the derived-before-base order set by the constructor.
		/// </summary>
		public bool GetNodeProperty(INode node, string name, out object value)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			value = null;

			foreach (var getter in this.properties)
			{
				if (getter.Name != name)
					continue;

				if (!IsNsSupported(node, getter))
					continue;

				if (getter.GetNodeProperty(node, out value))
					return true;
			}

			return false;
		}
		
		/// <summary>
		/// Uses the same first-match rule as GetNodeProperty; null means no getter with that name
		/// fits the node and arguments.
		/// </summary>
		public INodeMethod GetNodeMethod(NodeResolver resolver, INode node, string name, INode[][] arguments)
		{
			if (resolver == null)
				throw new ArgumentNullException("resolver");
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (var getter in this.methods)
			{
				if (getter.Name != name)
					continue;

				if (!IsNsSupported(node, getter))
					continue;

				var method = getter.GetNodeMethod(this, resolver, node, arguments);
				if(method != null)
					return method;
			}

			return null;
		}

		/// <summary>
		/// A null getter list means any namespace; otherwise the node id's namespace must be listed
		/// exactly.
		/// </summary>
		private bool IsNsSupported(INode node, GetterBase getter)
		{
			if (getter.Namespaces == null)
				return true;

			var ns = node.Id.Namespace;
			return (Array.IndexOf(getter.Namespaces, ns) != -1);
		}


		/// <summary>
		/// Distinct names only, in no set order because they come from a HashSet.
		/// </summary>
		private static string[] ToNames<T>(IEnumerable<T> items) where T : GetterBase
		{
			return new HashSet<string>(items.Select(i => i.Name)).ToArray();
		}
	}


	/// <summary>
	/// Can be repeated to list several namespaces. On a class it applies to the attributed methods
	/// declared in that class and in classes derived from it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class NodeExtensionNamespaceAttribute : Attribute
	{
		readonly string ns;

		public NodeExtensionNamespaceAttribute(string ns)
		{
			if (ns == null)
				throw new ArgumentNullException("ns");

			this.ns = ns;
		}

		public string Namespace
		{
			get { return this.ns; }
		}
	}

	/// <summary>
	/// Marks a class or method as working in any namespace, overriding namespace attributes placed
	/// beside it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class NodeExtensionNamespaceAnyAttribute : Attribute
	{
		public NodeExtensionNamespaceAnyAttribute()
		{
		}
	}

	/// <summary>
	/// Holds an optional explicit name; when it is null, the subclasses derive the name from the
	/// member.
	/// </summary>
	public class ExtendedNodeItemAttribute : Attribute
	{
		readonly string name;

		protected ExtendedNodeItemAttribute()
		{
		}
		protected ExtendedNodeItemAttribute(string name)
		{
			this.name = name;
		}

		public string Name { get { return this.name; } }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ExtendedNodePropertyAttribute : ExtendedNodeItemAttribute
	{
		public ExtendedNodePropertyAttribute()
		{
		}
		public ExtendedNodePropertyAttribute(string name)
			: base(name)
		{
		}

		static Regex nameRegex = new Regex(@"^Get([A-Za-z0-9_]+)$", RegexOptions.Compiled);

		/// <summary>
		/// An explicit Name is returned unchecked. Otherwise the name comes from a member of the
		/// form GetXXX, e.g. GetTitle gives "Title", and is checked against NodeProperties. An
		/// unregistered name is only reported through Trace.Fail and is still returned.
		/// </summary>
		internal string GetName(string memberName, Type valueType)
		{
			if (memberName == null)
				throw new ArgumentNullException("memberName");

			if (valueType == null)
				throw new ArgumentNullException("valueType");

			if (this.Name != null)
				return this.Name;

			var match = nameRegex.Match(memberName);
			if (!match.Success)
				throw new ArgumentException("メンバ名は GetXXX の形でなければなりません。");

			var name = match.Groups[1].Value;

			if (!NodeProperties.IsRegistered(name, valueType, !this.allowNull))
				Trace.Fail(String.Format("プロパティ {0}:{1} は登録されていません。", name, valueType));

			return name;
		}

		/// <summary>
		/// Set as a named attribute argument; the getter copies it, which lets the property method
		/// return null as a real value.
		/// </summary>
		bool allowNull;

		public bool AllowNull
		{
			get { return this.allowNull; }
			set { this.allowNull = value; }
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ExtendedNodeMethodAttribute : ExtendedNodeItemAttribute
	{
		NodeMethodModes mode;

		public ExtendedNodeMethodAttribute(NodeMethodModes mode)
			: this(mode, null)
		{
		}
		public ExtendedNodeMethodAttribute(NodeMethodModes mode, string name)
			: base(name)
		{
			this.mode = mode;
		}

		/// <summary>
		/// Without an explicit name, the member name is used as is and not checked. An explicit
		/// name is checked against the NodeMethods registry, reported through Trace.Fail if
		/// missing, and still returned.
		/// </summary>
		internal string GetName(string memberName)
		{
			if (memberName == null)
				throw new ArgumentNullException("memberName");

			if (this.Name == null)
				return memberName;

			if (!NodeMethods.IsRegisteredMethod(this.Name))
				Trace.Fail(String.Format("メソッド {0} は登録されていません。", this.Name));

			return this.Name;
		}

		public NodeMethodModes Mode
		{
			get { return this.mode; }
		}
	}
}
