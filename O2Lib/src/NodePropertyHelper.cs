/*
 * Non-generic entry point to the per-type property helpers. It reaches the cached
 * NodePropertyHelper<T> for a runtime type through reflection. When that type defines no value for
 * the name, it falls back to the method-link properties of NodeMethodHelper.
 */
using System;

namespace O2Lib
{
	using System.Collections.Generic;
	using System.Reflection;

	public sealed class NodePropertyHelper
	{
		static INodePropertyHelper GetInstance(Type type)
		{
			// Calling the static GetInstance of the closed generic type lets every object of one
			// runtime type share a single helper.
			Type t = typeof(NodePropertyHelper<>).MakeGenericType(new Type[] { type });
			MethodInfo m = t.GetMethod("GetInstance");
			return (INodePropertyHelper)m.Invoke(null, null);
		}

		public static bool GetProperty(object target, string name, out object value)
		{
			INodePropertyHelper helper = GetInstance(target.GetType());
			if (helper.GetProperty(target, name, out value))
				return true;

			if (NodeMethodHelper.GetMethodLinkProperty(target, name, out value))
				return true;
			
			return false;
		}

		public static bool GetPropertyAs<T>(T target, string name, out object value)
		{
			// Uses the static type T instead of the runtime type, so only members found on T are
			// seen.
			INodePropertyHelper helper = NodePropertyHelper<T>.GetInstance();
			if (helper.GetProperty(target, name, out value))
				return true;

			if (NodeMethodHelper.GetMethodLinkProperty(target, name, out value))
				return true;
			
			return false;
		}

		public static IEnumerable<INode> GetPropertyNodes(NodeId id, object target)
		{
			INodePropertyHelper helper = GetInstance(target.GetType());
			return helper.GetPropertyNodes(id, target);
		}
	}
}
