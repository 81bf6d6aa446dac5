// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FrozenLib
{
	/// <summary>
	/// A data class whose DeepClone copies the whole object graph reachable through its fields.
	/// Event handlers are not copied; strings, types and thread-bound (dispatcher) objects are shared.
	/// Equal by value, field by field (NodeIdXml keeps its own hash code, and records are removed
	/// by an equal copy of their ids).
	/// </summary>
	[Serializable]
	public abstract class DeepCloneable<T> where T : class
	{
		public T DeepClone()
		{
			return (T)DeepCopy.Copy(this, new Dictionary<object, object>(ReferenceComparer.Instance));
		}

		public override bool Equals(object obj)
		{
			return ValueMembers.FieldsEqual(this, obj);
		}

		public override int GetHashCode()
		{
			return ValueMembers.FieldsHash(this);
		}
	}

	internal static class DeepCopy
	{
		private static readonly MethodInfo memberwiseClone =
			typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		public static object Copy(object source, Dictionary<object, object> copies)
		{
			if (source == null) return null;
			var type = source.GetType();
			if (IsShared(type)) return source;

			object copy;
			if (copies.TryGetValue(source, out copy)) return copy;

			var array = source as Array;
			if (array != null)
			{
				var arrayCopy = (Array)array.Clone();
				copies[source] = arrayCopy;
				if (array.Rank == 1 && !IsShared(type.GetElementType()))
				{
					for (int i = 0; i < array.Length; i++)
					{
						arrayCopy.SetValue(Copy(array.GetValue(i), copies), i);
					}
				}
				return arrayCopy;
			}

			copy = memberwiseClone.Invoke(source, null);
			copies[source] = copy;
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						field.SetValue(copy, null);
						continue;
					}
					if (IsShared(field.FieldType) && field.FieldType.IsSealed) continue;
					field.SetValue(copy, Copy(field.GetValue(copy), copies));
				}
			}
			return copy;
		}

		private static bool IsShared(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type.IsPointer) return true;
			if (type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
				|| type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(DateTimeOffset))
				return true;
			if (typeof(Type).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)) return true;
			for (var t = type; t != null; t = t.BaseType)
			{
				if (t.FullName == "System.Windows.Threading.DispatcherObject") return true;
			}
			return false;
		}
	}

	internal sealed class ReferenceComparer : IEqualityComparer<object>
	{
		public static readonly ReferenceComparer Instance = new ReferenceComparer();

		public new bool Equals(object x, object y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
