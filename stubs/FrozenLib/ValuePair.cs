// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib
{
	/// <summary>
	/// Two values compared and hashed together.
	/// </summary>
	[Serializable]
	public struct ValuePair<T1, T2> : IEquatable<ValuePair<T1, T2>>
	{
		public T1 First;
		public T2 Second;

		public ValuePair(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}

		public bool Equals(ValuePair<T1, T2> other)
		{
			return EqualityComparer<T1>.Default.Equals(First, other.First)
				&& EqualityComparer<T2>.Default.Equals(Second, other.Second);
		}

		public override bool Equals(object obj)
		{
			return obj is ValuePair<T1, T2> && Equals((ValuePair<T1, T2>)obj);
		}

		public override int GetHashCode()
		{
			return EqualityComparer<T1>.Default.GetHashCode(First) * 31
				+ EqualityComparer<T2>.Default.GetHashCode(Second);
		}

		public override string ToString()
		{
			return "(" + First + ", " + Second + ")";
		}
	}
}
