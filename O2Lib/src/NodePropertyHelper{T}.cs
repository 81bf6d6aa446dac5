/*
 * Builds a name table once per type T from members marked with NodePropertyAttribute, and reads
 * values through that table by reflection. Marked members are properties, or methods of the form
 * bool GetX(out value). The static instance is created on first use of the closed type, and its
 * constructor fills the table that later calls only read. Name conflicts, unregistered default
 * names and malformed methods are reported through Trace.Fail, and the member is skipped.
 * GetProperty serves single lookups by name, while GetPropertyNodes walks the whole table to
 * return members marked as sub-nodes as child nodes.
 */
using System;

namespace O2Lib
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Reflection;

	sealed class NodePropertyHelper<T> : INodePropertyHelper
	{
		static readonly NodePropertyHelper<T> instance = new NodePropertyHelper<T>();
		readonly Dictionary<string, IDef> table = new Dictionary<string, IDef>();

		//============================================================
		#region -- 構築 --
		//============================================================

		NodePropertyHelper()
		{
			// Instance, static, public and non-public members are all scanned; for static members
			// reflection ignores the target.
			const BindingFlags BINDING_FLAGS =
				BindingFlags.Instance | BindingFlags.Static |
				BindingFlags.Public | BindingFlags.NonPublic;

			DefByProperty defByProperty;
			foreach (PropertyInfo property in typeof(T).GetProperties(BINDING_FLAGS))
			{
				if (DefByProperty.Create(property, out defByProperty))
				{
					this.AddToTable(property, defByProperty);
				}
			}

			// Properties are added before methods, so on a name clash the property keeps the name
			// and the method is rejected.
			DefByMethod defByMethod;
			foreach (MethodInfo method in typeof(T).GetMethods(BINDING_FLAGS))
			{
				if (DefByMethod.Create(method, out defByMethod))
				{
					this.AddToTable(method, defByMethod);
				}
			}
		}

		private void AddToTable(MemberInfo member, IDef def)
		{
			string name;
			if (def.Attribute.Name == null)
			{
				// 既定の名前で参照。

				name = def.DefaultName;
				if (name == null)
				{
					Trace.Fail("既定のプロパティが存在しません。");
					return;
				}

				// Only default names are checked against NodeProperties; an explicit attribute
				// name is taken as given.
				if (!NodeProperties.IsRegistered(
					name, def.PropertyType, !def.Attribute.AllowNull))
				{
					Trace.Fail(
						string.Format(
						"プロパティ {0}:{1} は登録されていません。", name, def.PropertyType));
					return;
				}
			}
			else
			{
				name = def.Attribute.Name;
			}

			// The first member to claim a name keeps it, and later ones are dropped.
			if (this.table.ContainsKey(name))
			{
				Trace.Fail(string.Format(
					"プロパティ {0} は既に定義されています。", name));
				return;
			}

			this.table.Add(name, def);
		}

		#endregion
		//============================================================
		#region -- 取得 --
		//============================================================

		private static NodePropertyAttribute GetNodePropertyAttribute(MemberInfo member)
		{
			// Returns null for unmarked members, which the Create methods treat as not being a
			// node property.
			object[] attrs = member.GetCustomAttributes(typeof(NodePropertyAttribute), false);
			if (attrs.Length == 0)
				return null;

			return (NodePropertyAttribute)attrs[0];
		}

		public static INodePropertyHelper GetInstance()
		{
			return NodePropertyHelper<T>.instance;
		}

		#endregion
		//============================================================
		#region -- GetProperty --
		//============================================================

		public bool GetProperty(object target, string name, out object value)
		{
			value = null;

			IDef def;
			// Unknown names return false with value null, so the caller can try other sources.
			if (!this.table.TryGetValue(name, out def))
				return false;	// 規定無し。

			return def.GetValue(target, out value);
		}

		public IEnumerable<INode> GetPropertyNodes(NodeId id, object target)
		{
			foreach (KeyValuePair<string, IDef> pair in this.table)
			{
				IDef def = pair.Value;
				object value;
				// Only sub-node members yield, and a failed or null read is skipped. INode values
				// are returned as they are; any other value is wrapped in an ApplicationNode named
				// by its table key under the given id. Values are read lazily, as the caller
				// enumerates.
				if (def.Attribute.IsSubNode)
				{
					if (def.GetValue(target, out value))
					{
						if (value != null)
						{
							if (typeof(INode).IsAssignableFrom(def.PropertyType))
								yield return (INode)value;
							else
								yield return new ApplicationNode(id, null, pair.Key, value);
						}
					}
				}
			}
		}

		#endregion
		//============================================================
		#region -- IDef --
		//============================================================

		interface IDef
		{
			bool GetValue(object target, out object value);
			string DefaultName { get; }
			Type PropertyType { get; }
			NodePropertyAttribute Attribute { get; }
		}

		struct DefByProperty : IDef
		{
			readonly PropertyInfo property;
			readonly NodePropertyAttribute attribute;

			public static bool Create(PropertyInfo info, out DefByProperty def)
			{
				// The out parameter must be assigned before returning false, hence the default
				// value first.
				def = new DefByProperty();
				NodePropertyAttribute attribute = GetNodePropertyAttribute(info);
				if (attribute == null)
					return false;

				def = new DefByProperty(info, attribute);
				return true;
			}

			DefByProperty(PropertyInfo property, NodePropertyAttribute attribute)
			{
				this.property = property;
				this.attribute = attribute;
			}

			//============================================================

			public string DefaultName
			{
				get { return this.property.Name; }
			}

			public bool GetValue(object target, out object value)
			{
				try
				{
					value = this.property.GetValue(target, null);
					// A null value succeeds only when AllowNull is set; with AllowNull false, null
					// returns false and value stays null.
					return this.attribute.AllowNull || value != null;
				}
				catch (TargetInvocationException ex)
				{
					// Rethrows the getter's own exception instead of the reflection wrapper;
					// rethrowing this way resets its stack trace.
					throw ex.InnerException;
				}
			}

			public Type PropertyType
			{
				get { return this.property.PropertyType; }
			}

			public NodePropertyAttribute Attribute
			{
				get { return this.attribute; }
			}
		}

		struct DefByMethod : IDef
		{
			readonly MethodInfo method;
			readonly NodePropertyAttribute attribute;

			public static bool Create(MethodInfo method, out DefByMethod def)
			{
				def = new DefByMethod();
				NodePropertyAttribute attribute = GetNodePropertyAttribute(method);
				if (attribute == null)
					return false;

				// The method's shape is checked once here, so GetValue can cast the return value
				// to bool and read args[0] without further checks.
				if (method.ReturnType != typeof(bool))
				{
					Trace.Fail("プロパティ取得メソッドの戻り値がbool型以外です。");
					return false;
				}

				ParameterInfo[] ps = method.GetParameters();
				if (ps.Length != 1 || !ps[0].IsOut)
				{
					Trace.Fail("プロパティ取得メソッドの引数は一つの出力引数でなければなりません。");
					return false;
				}

				def = new DefByMethod(method, attribute);
				return true;
			}

			DefByMethod(MethodInfo method, NodePropertyAttribute attribute)
			{
				this.method = method;
				this.attribute = attribute;
			}

			//============================================================

			public string DefaultName
			{
				get
				{
					const string PREFIX = "Get";
					string name = this.method.Name;
					// GetTitle yields Title; a name without the Get prefix yields null, which
					// AddToTable rejects unless the attribute supplies a name.
					if (name.StartsWith(PREFIX))
						return name.Substring(PREFIX.Length);
					else
						return null;
				}
			}

			public bool GetValue(object target, out object value)
			{
				// Invoke writes the out argument back into args, so args[0] holds the value after
				// the call.
				object[] args = new object[] { null };
				bool success = (bool)this.method.Invoke(target, args);
				value = args[0];
				return success && (this.attribute.AllowNull || value != null);
			}

			public Type PropertyType
			{
				get
				{
					ParameterInfo[] ps = this.method.GetParameters();
					// The out parameter is a by-ref type; its element type is the value type.
					return ps[0].ParameterType.GetElementType();
				}
			}

			public NodePropertyAttribute Attribute
			{
				get { return this.attribute; }
			}
		}

		#endregion
	}
}
