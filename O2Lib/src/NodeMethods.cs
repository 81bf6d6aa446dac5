/*
 * Keeps a static registry of method definitions, read by reflection from public static Def fields.
 * The static constructor registers this class's own fields, and Register adds other classes while
 * walking up their base types. A null field is replaced with a fresh Def, and a Def without a name
 * takes its field's name, so Delete is registered as "Delete".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using O2Lib.Namespaces;

namespace O2Lib
{
	/// <summary>
	/// ノードに対して特定の操作を行うことを示すメソッド名を定義・管理します。
	/// </summary>
	public class NodeMethods
	{
		public const string LinkName = "MethodLink:";

		public static readonly Def Open = null;
		public static readonly Def Delete = new Def(null, NodeModifyModes.Remove);
		public static readonly Def CreateSubNode = new Def(null, NodeModifyModes.Create);
		public static readonly Def CreateSubFolder = new Def(null, NodeModifyModes.Create);
		public static readonly Def Paste = new Def(null, NodeModifyModes.Create);
		
		private static readonly Dictionary<string, Def> table = new Dictionary<string, Def>();
		private static readonly HashSet<Type> types = new HashSet<Type>();

		public static bool IsRegisteredMethod(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			return table.ContainsKey(name);
		}

		public static Def GetDef(string name)
		{
			Def def;
			if (table.TryGetValue(name, out def))
				return def;

			// An unknown name gets a new Def with no edit modes, which is not added to the table.
			return new Def(name, NodeModifyModes.None);
		}

		public static IEnumerable<Def> GetMethods()
		{
			return table.Values;
		}

		static NodeMethods()
		{
			Register(typeof(NodeMethods));
		}

		public static void Register(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			// GetFields here does not return static fields of base classes, hence the walk; it
			// stops at the first type already registered, because that type's bases were
			// registered along with it.
			for (; type != null; type = type.BaseType)
			{
				if (!RegisterAs(type))
					break;
			}
		}

		private static bool RegisterAs(Type type)
		{
			if (!types.Add(type))
				return false;

			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				if (field.FieldType == typeof(Def))
				{
					var def = (Def)field.GetValue(null);
					if (def == null)
					{
						def = new Def(null, NodeModifyModes.None);
						field.SetValue(null, def);
					}
					((IDefInit)def).Init(field);

					// Dictionary.Add throws for a name already in the table, so two fields with
					// the same name in registered classes make Register throw.
					table.Add(def.Name, def);
				}
			}

			return true;
		}

		interface IDefInit
		{
			void Init(FieldInfo field);
		}

		public class Def : IDefInit
		{
			string name;
			NodeModifyModes editModes;

			public Def(string name, NodeModifyModes editModes)
			{
				this.name = name;
				this.editModes = editModes;
			}

			void IDefInit.Init(FieldInfo field)
			{
				if (this.name == null)
					this.name = field.Name;
			}

			public string Name
			{
				get { return this.name; }
			}

			public NodeModifyModes EditModes
			{
				get { return this.editModes; }
			}

			public NodeId MethodNsNodeId
			{
				get { return MethodNs.GetMethodNodeId(this.Name); }
			}
		}


		/// <summary>
		/// For example, "Open" becomes "MethodLink:Open", the same name that Link-mode extension
		/// properties are given.
		/// </summary>
		public static string LinkNameOf(string name)
		{
			return LinkName + name;
		}

		public static NodeProperties.IDef<NodeId[]> LinkOf(string name)
		{
			var def = new NodeProperties.Def<NodeId[]>(LinkNameOf(name), (NodeId[])null);
			def.Init(null);
			return def;
		}
	}
}
