// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace FrozenLib
{
	/// <summary>
	/// A class whose equality, hash code and text come from its fields (arrays compared item by
	/// item), skipping fields marked <c>[ValueField(false)]</c>.
	/// </summary>
	[Serializable]
	public abstract class ValueClassBase
	{
		public override bool Equals(object obj)
		{
			return ValueMembers.FieldsEqual(this, obj);
		}

		public override int GetHashCode()
		{
			return ValueMembers.FieldsHash(this);
		}

		public override string ToString()
		{
			return ValueMembers.FieldsToString(this);
		}
	}

	/// <summary>
	/// <see cref="ValueClassBase"/> with typed equality.
	/// </summary>
	[Serializable]
	public abstract class ValueClass<T> : ValueClassBase, IEquatable<T> where T : class
	{
		public bool Equals(T other)
		{
			return ValueMembers.FieldsEqual(this, other);
		}
	}

	/// <summary>
	/// Says whether a field takes part in value equality, hash code and text; false leaves it out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class ValueFieldAttribute : Attribute
	{
		public ValueFieldAttribute(bool isValue)
		{
			IsValue = isValue;
		}

		public bool IsValue { get; private set; }
	}

	/// <summary>
	/// Marks a value class whose members form a tree of values (arrays of value classes).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class ValueTreeFromMembersAttribute : Attribute
	{
	}

	/// <summary>
	/// Field-wise text and hash code for structs and classes that implement them by hand.
	/// </summary>
	public static class ValueExt
	{
		public static string MemberToString<T>(this T value)
		{
			return ValueMembers.FieldsToString(value);
		}

		public static int MemberToHashCode<T>(this T value)
		{
			return ValueMembers.FieldsHash(value);
		}
	}

	internal static class ValueMembers
	{
		private static readonly Dictionary<Type, FieldInfo[]> fieldsCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// Instance fields from the base class down, without delegates (events) and fields marked
		/// <c>[ValueField(false)]</c>.
		/// </summary>
		public static FieldInfo[] GetFields(Type type)
		{
			lock (fieldsCache)
			{
				FieldInfo[] result;
				if (fieldsCache.TryGetValue(type, out result)) return result;

				var chain = new List<Type>();
				for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				{
					chain.Insert(0, t);
				}
				var list = new List<FieldInfo>();
				foreach (var t in chain)
				{
					foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
						var attr = (ValueFieldAttribute)Attribute.GetCustomAttribute(field, typeof(ValueFieldAttribute));
						if (attr != null && !attr.IsValue) continue;
						list.Add(field);
					}
				}
				result = list.ToArray();
				fieldsCache[type] = result;
				return result;
			}
		}

		public static bool FieldsEqual(object a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null || b == null || a.GetType() != b.GetType()) return false;
			foreach (var field in GetFields(a.GetType()))
			{
				if (!ItemEquals(field.GetValue(a), field.GetValue(b))) return false;
			}
			return true;
		}

		public static int FieldsHash(object a)
		{
			if (a == null) return 0;
			int hash = 17;
			foreach (var field in GetFields(a.GetType()))
			{
				hash = hash * 31 + ItemHash(field.GetValue(a));
			}
			return hash;
		}

		public static string FieldsToString(object a)
		{
			if (a == null) return "null";
			var b = new StringBuilder();
			b.Append(a.GetType().Name).Append(" {");
			var first = true;
			foreach (var field in GetFields(a.GetType()))
			{
				b.Append(first ? " " : ", ");
				first = false;
				b.Append(MemberName(field.Name)).Append(" = ");
				AppendItem(b, field.GetValue(a));
			}
			b.Append(" }");
			return b.ToString();
		}

		/// <summary>
		/// Arrays compare item by item; anything else through Equals.
		/// </summary>
		public static bool ItemEquals(object a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null || b == null) return false;
			var arrayA = a as Array;
			var arrayB = b as Array;
			if (arrayA != null && arrayB != null)
			{
				if (arrayA.Length != arrayB.Length) return false;
				var ea = arrayA.GetEnumerator();
				var eb = arrayB.GetEnumerator();
				while (ea.MoveNext() && eb.MoveNext())
				{
					if (!ItemEquals(ea.Current, eb.Current)) return false;
				}
				return true;
			}
			return a.Equals(b);
		}

		public static int ItemHash(object a)
		{
			if (a == null) return 0;
			var array = a as Array;
			if (array == null) return a.GetHashCode();
			int hash = array.Length;
			foreach (var item in array)
			{
				hash = hash * 31 + ItemHash(item);
			}
			return hash;
		}

		private static void AppendItem(StringBuilder b, object value)
		{
			if (value == null)
			{
				b.Append("null");
				return;
			}
			if (value is string)
			{
				b.Append('"').Append((string)value).Append('"');
				return;
			}
			var array = value as IEnumerable;
			if (value is Array)
			{
				b.Append('[');
				var first = true;
				foreach (var item in array)
				{
					if (!first) b.Append(", ");
					first = false;
					AppendItem(b, item);
				}
				b.Append(']');
				return;
			}
			b.Append(value);
		}

		/// <summary>
		/// Auto-property backing fields show under their property name.
		/// </summary>
		private static string MemberName(string fieldName)
		{
			if (fieldName.StartsWith("<"))
			{
				var end = fieldName.IndexOf('>');
				if (end > 1) return fieldName.Substring(1, end - 1);
			}
			return fieldName;
		}
	}
}
