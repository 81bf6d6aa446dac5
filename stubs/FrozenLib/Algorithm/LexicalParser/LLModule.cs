// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FrozenLib.Algorithm.LexicalParser
{
	/// <summary>
	/// Base of a grammar module over items of type T. A derived class builds symbols with the
	/// static From... and Sequence methods and the operators: "|" is an ordered choice (the first
	/// alternative that matches wins, as in a PEG), "+" a sequence, where a string operand is
	/// matched literally and its value dropped. Repetition is greedy; nothing backtracks into a
	/// symbol that has matched.
	/// </summary>
	public class LLModule<T>
	{
		protected LLModule()
		{
		}

		/// <summary>
		/// The items being parsed; Text caches a string form for regex symbols.
		/// </summary>
		internal sealed class Input
		{
			internal readonly T[] Items;
			internal string Text;

			internal Input(T[] items)
			{
				this.Items = items;
			}
		}

		internal delegate bool MatchFunc<TValue>(Input input, int position, out int end, out TValue value);

		public sealed class Symbol<TValue>
		{
			internal readonly MatchFunc<TValue> Match;

			internal Symbol(MatchFunc<TValue> match)
			{
				this.Match = match;
			}

			public Symbol<TResult> Select<TResult>(Func<TValue, TResult> selector)
			{
				if (selector == null) throw new ArgumentNullException("selector");
				var match = this.Match;
				return new Symbol<TResult>((Input input, int position, out int end, out TResult value) =>
				{
					TValue v;
					if (match(input, position, out end, out v))
					{
						value = selector(v);
						return true;
					}
					value = default(TResult);
					return false;
				});
			}

			/// <summary>
			/// Matches like this symbol and gives the constant value instead.
			/// </summary>
			public Symbol<TResult> Value<TResult>(TResult result)
			{
				return this.Select(i => result);
			}

			/// <summary>
			/// Matches this symbol from min to max times, as many as it can; an empty match ends
			/// the repetition so that it cannot loop.
			/// </summary>
			public Symbol<IEnumerable<TValue>> Repeat(int min, int max)
			{
				if (min < 0 || max < min) throw new ArgumentOutOfRangeException("max");
				var match = this.Match;
				return new Symbol<IEnumerable<TValue>>((Input input, int position, out int end, out IEnumerable<TValue> value) =>
				{
					var list = new List<TValue>();
					end = position;
					while (list.Count < max)
					{
						int e;
						TValue v;
						if (!match(input, end, out e, out v)) break;
						list.Add(v);
						var advanced = e != end;
						end = e;
						if (!advanced) break;
					}
					value = list;
					return list.Count >= min;
				});
			}

			public Grammar<TValue> ToGrammar()
			{
				return new Grammar<TValue>(this);
			}

			public static Symbol<TValue> operator |(Symbol<TValue> first, Symbol<TValue> second)
			{
				if (first == null) throw new ArgumentNullException("first");
				if (second == null) throw new ArgumentNullException("second");
				MatchFunc<TValue> m1 = first.Match, m2 = second.Match;
				return new Symbol<TValue>((Input input, int position, out int end, out TValue value) =>
					m1(input, position, out end, out value) || m2(input, position, out end, out value));
			}

			public static Symbol<TValue> operator +(IEnumerable<T> literal, Symbol<TValue> symbol)
			{
				return Sequence(FromValues(literal), symbol, (l, v) => v);
			}

			public static Symbol<TValue> operator +(Symbol<TValue> symbol, IEnumerable<T> literal)
			{
				return Sequence(symbol, FromValues(literal), (v, l) => v);
			}

			/// <summary>
			/// Appends the value of the second symbol to the values of the first.
			/// </summary>
			public static Symbol<IEnumerable<TValue>> operator +(Symbol<IEnumerable<TValue>> values, Symbol<TValue> last)
			{
				return Sequence(values, last, (l, v) => l.Concat(new[] { v }));
			}
		}

		public sealed class Grammar<TValue>
		{
			readonly Symbol<TValue> root;

			internal Grammar(Symbol<TValue> root)
			{
				this.root = root;
			}

			/// <summary>
			/// Parses the whole input; throws FormatException unless the root symbol matches all
			/// of it.
			/// </summary>
			public TValue FullMatch(IEnumerable<T> input)
			{
				if (input == null) throw new ArgumentNullException("input");
				var items = new Input(input.ToArray());
				int end;
				TValue value;
				var matched = this.root.Match(items, 0, out end, out value);
				if (matched && end == items.Items.Length) return value;
				throw new FormatException(string.Format("The input does not match the grammar (matched up to {0} of {1}).",
					matched ? end : 0, items.Items.Length));
			}
		}

		internal static Symbol<TValue> FromMatch<TValue>(MatchFunc<TValue> match)
		{
			return new Symbol<TValue>(match);
		}

		/// <summary>
		/// One item for which the predicate holds.
		/// </summary>
		public static Symbol<T> FromPredicate(Func<T, bool> predicate)
		{
			if (predicate == null) throw new ArgumentNullException("predicate");
			return new Symbol<T>((Input input, int position, out int end, out T value) =>
			{
				end = position + 1;
				if (position < input.Items.Length && predicate(input.Items[position]))
				{
					value = input.Items[position];
					return true;
				}
				value = default(T);
				return false;
			});
		}

		/// <summary>
		/// One item equal to the value.
		/// </summary>
		public static Symbol<T> FromValue(T item)
		{
			var comparer = EqualityComparer<T>.Default;
			return FromPredicate(i => comparer.Equals(i, item));
		}

		/// <summary>
		/// The items in order; an empty list matches the empty input.
		/// </summary>
		public static Symbol<T[]> FromValues(IEnumerable<T> items)
		{
			if (items == null) throw new ArgumentNullException("items");
			var array = items.ToArray();
			var comparer = EqualityComparer<T>.Default;
			return new Symbol<T[]>((Input input, int position, out int end, out T[] value) =>
			{
				end = position + array.Length;
				value = array;
				if (end > input.Items.Length) return false;
				for (var i = 0; i < array.Length; i++)
				{
					if (!comparer.Equals(input.Items[position + i], array[i])) return false;
				}
				return true;
			});
		}

		public static Symbol<TResult> Sequence<T1, T2, TResult>(Symbol<T1> first, Symbol<T2> second, Func<T1, T2, TResult> selector)
		{
			if (first == null) throw new ArgumentNullException("first");
			if (second == null) throw new ArgumentNullException("second");
			if (selector == null) throw new ArgumentNullException("selector");
			MatchFunc<T1> m1 = first.Match;
			MatchFunc<T2> m2 = second.Match;
			return new Symbol<TResult>((Input input, int position, out int end, out TResult value) =>
			{
				T1 v1;
				T2 v2;
				if (m1(input, position, out end, out v1) && m2(input, end, out end, out v2))
				{
					value = selector(v1, v2);
					return true;
				}
				value = default(TResult);
				return false;
			});
		}

		public static Symbol<TResult> Sequence<T1, T2, T3, TResult>(Symbol<T1> first, Symbol<T2> second, Symbol<T3> third, Func<T1, T2, T3, TResult> selector)
		{
			if (selector == null) throw new ArgumentNullException("selector");
			var firstTwo = Sequence(first, second, (a, b) => new KeyValuePair<T1, T2>(a, b));
			return Sequence(firstTwo, third, (ab, c) => selector(ab.Key, ab.Value, c));
		}
	}
}
