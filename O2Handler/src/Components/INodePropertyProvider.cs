/*
 * Asks for a value of type T about a node, delivered through a callback and cancelable.
 */
using System;
using FrozenLib;
using O2Lib;

namespace O2Handler.Components
{
	public interface INodePropertyProvider<T>
	{
		ICancelable Query(INode node, Action<T> callback, O2Lib.Components.QueryCacheOptions cacheOption);
	}
}
