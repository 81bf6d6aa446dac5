// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// One shared empty array per item type.
	/// </summary>
	public static class EmptyArray<T>
	{
		public static readonly T[] Default = new T[0];
	}

	/// <summary>
	/// One shared empty read-only list per item type.
	/// </summary>
	public static class EmptyList<T>
	{
		public static readonly IList<T> Default = new System.Collections.ObjectModel.ReadOnlyCollection<T>(EmptyArray<T>.Default);
	}
}
