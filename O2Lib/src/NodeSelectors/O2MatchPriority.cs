/*
 * Scores how well a keyword skip-matched a target string, so that candidates can be ordered.
 * Create takes the target positions hit by the keyword characters and a flag per target character
 * marking word heads, and derives four measures. CompareTo ranks them in a fixed order: fewer
 * non-head run starts, then a longer consecutive run, then a hit at position zero, then a shorter
 * target. Greater means better, so Max keeps the better score; MinValue takes the worst value of
 * each measure.
 */
using System;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib.NodeSelectors
{
	/// <summary>
	/// スキップ一致の優先度を表します。
	/// </summary>
	public struct O2MatchPriority : IComparable<O2MatchPriority>, IEquatable<O2MatchPriority>
	{
		/// <summary>
		/// 頭以外の文字が含まれている個数。
		/// </summary>
		public int NoHeadCount;

		/// <summary>
		/// 頭文字が連続している最大の長さ。
		/// </summary>
		public int MaxLength;

		/// <summary>
		/// 先頭がヒットしているかどうか。
		/// </summary>
		public bool FirstHitFirst;

		/// <summary>
		/// ヒットさせた文字列の総長。
		/// </summary>
		public int TargetLength;

		/// <summary>
		/// ヒット状況を解析して、落差を導き出します。
		/// </summary>
		/// <param name="matchIndices"></param>
		/// <param name="isHeads"></param>
		/// <returns></returns>
		public static O2MatchPriority Create(
			IList<int> matchIndices, IList<bool> isHeads)
		{
			if (matchIndices == null)
				throw new ArgumentNullException("matchIndices");

			if (isHeads == null)
				throw new ArgumentNullException("isHeads");

			O2MatchPriority result;
			result.NoHeadCount = 0;
			result.MaxLength = 0;
			// matchIndices must hold at least one index; FirstHitFirst is true when the first hit
			// lands on the target's first character.
			result.FirstHitFirst = matchIndices[0] == 0;
			result.TargetLength = isHeads.Count;

			// -2 makes the first index, even 0, start a new run, since 0 is not -2 + 1.
			int lastMatchIndex = -2;
			int lastMatchStartIndex = 0;

			for (int matchIndex = 0; matchIndex < matchIndices.Count; matchIndex++)
			{
				int targetIndex = matchIndices[matchIndex];

				// A hit not directly after the previous one starts a new run; only run starts are
				// checked against the head flags, so a run beginning mid-word adds one to
				// NoHeadCount.
				if (targetIndex != lastMatchIndex + 1)
				{
					// 連続していない。
					if (!isHeads[targetIndex])
						result.NoHeadCount++;

					// そして最長の連続数を計測してみる。
					result.MaxLength =
						Math.Max(
						result.MaxLength,
						matchIndex - lastMatchStartIndex);

					// The run just closed covered matchIndex - lastMatchStartIndex keyword
					// characters; on the first iteration that length is 0.
					lastMatchStartIndex = matchIndex;
				}

				lastMatchIndex = targetIndex;
			}

			// The last run is closed after the loop. Hits 0, 1, 4 on "FooBar" (heads at 0 and 3)
			// form runs [0,1] and [4]; 4 is not a head, so NoHeadCount is 1, MaxLength 2,
			// FirstHitFirst true, TargetLength 6.
			result.MaxLength =
				Math.Max(
				result.MaxLength,
				matchIndices.Count - lastMatchStartIndex);
			return result;
		}

		/// <summary>
		/// On a tie, r is returned.
		/// </summary>
		public static O2MatchPriority Max(O2MatchPriority l, O2MatchPriority r)
		{
			return l > r ? l : r;
		}

		public static O2MatchPriority Min(O2MatchPriority l, O2MatchPriority r)
		{
			return l < r ? l : r;
		}

		public static O2MatchPriority MinValue
		{
			get
			{
				O2MatchPriority result;
				result.NoHeadCount = Int32.MaxValue;
				result.MaxLength = 0;
				result.FirstHitFirst = false;
				result.TargetLength = Int32.MaxValue;

				return result;
			}
		}

		#region object implements

		/// <summary>
		/// ハッシュコードを取得します。
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.MemberToHashCode();
		}

		/// <summary>
		/// 文字列表現を取得します。
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return this.MemberToString();
		}


		/// <summary>
		/// 等価比較します。
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			return BasicUtility.EqualsImpl(this, obj);
		}

		#endregion

		#region IEquatable<O2MatchPriority> implements

		/// <summary>
		/// Equality comes from CompareTo, so two scores are equal exactly when all four measures
		/// are equal.
		/// </summary>
		public bool Equals(O2MatchPriority other)
		{
			return this.CompareTo(other) == 0;
		}

		public int CompareTo(O2MatchPriority other)
		{
			// For NoHeadCount and TargetLength a smaller value compares greater; NoHeadCount 0
			// beats 1 whatever the later measures are.
			if (this.NoHeadCount != other.NoHeadCount)
				return this.NoHeadCount < other.NoHeadCount ? 1 : -1;

			if (this.MaxLength != other.MaxLength)
				return this.MaxLength > other.MaxLength ? 1 : -1;

			if (this.FirstHitFirst != other.FirstHitFirst)
				return this.FirstHitFirst ? 1 : -1;

			if (this.TargetLength != other.TargetLength)
				return this.TargetLength < other.TargetLength ? 1 : -1;

			return 0;
		}

		#endregion

		//============================================================
		#region operators
		//============================================================

		/// <summary>
		/// 等価比較します。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator ==(O2MatchPriority l, O2MatchPriority r)
		{
			return l.Equals(r);
		}

		/// <summary>
		/// 不等価比較。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator !=(O2MatchPriority l, O2MatchPriority r)
		{
			return !(l == r);
		}

		/// <summary>
		/// 右辺より小さいかどうかを判定します。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator <(O2MatchPriority l, O2MatchPriority r)
		{
			return l.CompareTo(r) < 0;
		}

		/// <summary>
		/// 右辺以下かどうかを判定します。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator <=(O2MatchPriority l, O2MatchPriority r)
		{
			return l.CompareTo(r) <= 0;
		}

		/// <summary>
		/// 右辺より大きいかどうかを判定します。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator >(O2MatchPriority l, O2MatchPriority r)
		{
			return l.CompareTo(r) > 0;
		}

		/// <summary>
		/// 右辺以上かどうかを判定します。
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static bool operator >=(O2MatchPriority l, O2MatchPriority r)
		{
			return l.CompareTo(r) >= 0;
		}

		#endregion		
	}
}
