// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// A fixed-size list view of part of an array; Set points it at another part without copying.
	/// </summary>
	public class SubsetList<T> : IList<T>
	{
		private T[] array = EmptyArray<T>.Default;
		private int offset;
		private int count;

		public void Set(T[] array, int index, int length)
		{
			if (array == null) throw new ArgumentNullException("array");
			if (index < 0 || length < 0 || array.Length - index < length) throw new ArgumentOutOfRangeException("index");
			this.array = array;
			this.offset = index;
			this.count = length;
		}

		public T this[int index]
		{
			get
			{
				if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
				return array[offset + index];
			}
			set
			{
				if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
				array[offset + index] = value;
			}
		}

		public int Count
		{
			get { return count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public int IndexOf(T item)
		{
			var index = Array.IndexOf(array, item, offset, count);
			return index < 0 ? -1 : index - offset;
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] target, int arrayIndex)
		{
			Array.Copy(array, offset, target, arrayIndex, count);
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < count; i++)
			{
				yield return array[offset + i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void IList<T>.Insert(int index, T item) { throw new NotSupportedException(); }
		void IList<T>.RemoveAt(int index) { throw new NotSupportedException(); }
		void ICollection<T>.Add(T item) { throw new NotSupportedException(); }
		void ICollection<T>.Clear() { throw new NotSupportedException(); }
		bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }
	}
}
