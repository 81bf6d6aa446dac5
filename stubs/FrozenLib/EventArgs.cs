// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;

namespace FrozenLib
{
	public delegate void ValueEventHandler<T>(object sender, ValueEventArgs<T> e);

	public class ValueEventArgs<T> : EventArgs
	{
		public ValueEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}

	public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);

	public class ValueChangedEventArgs<T> : EventArgs
	{
		public ValueChangedEventArgs(T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public T OldValue { get; private set; }
		public T NewValue { get; private set; }
	}

	public delegate void IndexChangedEventHandler<T>(object sender, IndexChangedEventArgs<T> e);

	/// <summary>
	/// A move from one position and item to another; -1 stands for none.
	/// </summary>
	public class IndexChangedEventArgs<T> : EventArgs
	{
		public IndexChangedEventArgs(int oldIndex, T oldValue, int newIndex, T newValue)
		{
			OldIndex = oldIndex;
			OldValue = oldValue;
			NewIndex = newIndex;
			NewValue = newValue;
		}

		public int OldIndex { get; private set; }
		public T OldValue { get; private set; }
		public int NewIndex { get; private set; }
		public T NewValue { get; private set; }
	}

	public delegate void RangeEventHandler(object sender, RangeEventArgs e);

	/// <summary>
	/// A range of list positions that was or is about to be changed.
	/// </summary>
	public class RangeEventArgs : EventArgs
	{
		public RangeEventArgs(IntRange range)
		{
			Range = range;
		}

		public IntRange Range { get; private set; }

		public int Index
		{
			get { return Range.Index; }
		}

		public int Length
		{
			get { return Range.Length; }
		}
	}

	public delegate void ListItemEventHandler<T>(object sender, ListItemEventArgs<T> e);

	/// <summary>
	/// One list item and its position.
	/// </summary>
	public class ListItemEventArgs<T> : EventArgs
	{
		public ListItemEventArgs(int index, T value)
		{
			Index = index;
			Value = value;
		}

		public int Index { get; private set; }
		public T Value { get; private set; }
	}

	public delegate void MessageEventHandler(object sender, MessageEventArgs e);

	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}
}
