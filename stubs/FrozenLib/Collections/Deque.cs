// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// A double-ended queue on a ring buffer; enumerates from first to last.
	/// </summary>
	public class Deque<T> : IEnumerable<T>
	{
		private T[] buffer = new T[8];
		private int head;
		private int count;

		public int Count
		{
			get { return count; }
		}

		public void PushLast(T item)
		{
			Grow();
			buffer[(head + count) % buffer.Length] = item;
			count++;
		}

		public T PopFirst()
		{
			if (count == 0) throw new InvalidOperationException("The deque is empty.");
			var item = buffer[head];
			buffer[head] = default(T);
			head = (head + 1) % buffer.Length;
			count--;
			return item;
		}

		public T PopLast()
		{
			if (count == 0) throw new InvalidOperationException("The deque is empty.");
			var index = (head + count - 1) % buffer.Length;
			var item = buffer[index];
			buffer[index] = default(T);
			count--;
			return item;
		}

		public void Clear()
		{
			Array.Clear(buffer, 0, buffer.Length);
			head = 0;
			count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < count; i++)
			{
				yield return buffer[(head + i) % buffer.Length];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void Grow()
		{
			if (count < buffer.Length) return;
			var next = new T[buffer.Length * 2];
			for (int i = 0; i < count; i++)
			{
				next[i] = buffer[(head + i) % buffer.Length];
			}
			buffer = next;
			head = 0;
		}
	}
}
