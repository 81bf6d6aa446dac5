// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;

namespace FrozenLib
{
	/// <summary>
	/// The absent value: converts to an empty <see cref="NullT{T}"/> of any type.
	/// </summary>
	public struct NullT
	{
		public static readonly NullT Null = new NullT();
	}

	/// <summary>
	/// A value that may be absent. Unlike a null reference, a present value may itself be null.
	/// </summary>
	public struct NullT<T>
	{
		private readonly T value;
		private readonly bool hasValue;

		public static readonly NullT<T> Null = new NullT<T>();

		public NullT(T value)
		{
			this.value = value;
			this.hasValue = true;
		}

		public bool HasValue
		{
			get { return hasValue; }
		}

		/// <summary>
		/// Throws when there is no value.
		/// </summary>
		public T Value
		{
			get
			{
				if (!hasValue) throw new InvalidOperationException("NullT has no value.");
				return value;
			}
		}

		/// <summary>
		/// Keeps the absence and converts a present value to T.
		/// </summary>
		public static NullT<T> From<TFrom>(NullT<TFrom> source) where TFrom : T
		{
			return source.HasValue ? new NullT<T>(source.Value) : Null;
		}

		public static implicit operator NullT<T>(T value)
		{
			return new NullT<T>(value);
		}

		public static implicit operator NullT<T>(NullT value)
		{
			return Null;
		}

		public override string ToString()
		{
			if (!hasValue) return "(none)";
			return value == null ? "null" : value.ToString();
		}
	}
}
