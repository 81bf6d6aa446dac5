// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;

namespace FrozenLib
{
	/// <summary>
	/// A typed weak reference; a null target is allowed.
	/// </summary>
	public class WeakReferenceT<T> where T : class
	{
		private readonly WeakReference reference;

		public WeakReferenceT(T target)
		{
			reference = new WeakReference(target);
		}

		public T Target
		{
			get { return reference.Target as T; }
			set { reference.Target = value; }
		}

		public bool IsAlive
		{
			get { return reference.IsAlive; }
		}
	}
}
