using System;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib.NodeSelectors {

	/// <summary>
	/// O2解釈キーワードマッチャ。
	/// </summary>
	/// <remarks>
	/// よくオブジェクトを使い回すのは動作中の検査がめんどいので
	/// メソッド毎にO2Matchを作る。
	/// </remarks>
	public class O2Match {
		private SkipMatcher<char> match;

		/// <summary>
		/// O2Match。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="keyword"/> が null。</pre>
		/// </exception>
		public O2Match(string keyword) {
			if (keyword == null) { throw new ArgumentNullException("keyword"); }

			// Used here as given; only Create normalizes the keyword first.
			match = new SkipMatcher<char>(keyword.ToCharArray());
		}

		/// <summary>
		/// 受け取ったキーワードを正規化し、
		/// SkipMatcherを適用する。
		/// </summary>
		public static O2Match Create(string keyword) {
			return new O2Match(KeywordUtility.NormalizeKeyword(keyword));
		}

		/// <summary>
		/// マッチ判定。
		/// </summary>
		public bool IsMatch(IO2MatchTarget target) {
			if (target == null) { throw new ArgumentNullException("target"); }

			// Only whether a first match exists; this gives no ranking.
			return match.FindFirst(target.Text, target.FirstHitLength);
		}

		/// <summary>
		/// ベストマッチを見つける。
		/// </summary>
		public O2MatchPriority? BestMatch(IO2MatchTarget target) {
			if (target == null) { throw new ArgumentNullException("target"); }

			if (!match.FindFirst(target.Text, target.FirstHitLength)) {
				return null;
			}

			// キーワードを消費しうる文字列上の位置は
			// 左配置・間引く模索・非境界文字・右配置
			// そして
			// マッチしたキーワード部分文字列をより大きく包含する箇所
			// つまりマッチ済部分文字列長・アクセプトするインデックスの順

			O2MatchPriority result = O2MatchPriority.MinValue;
			// Every match found is compared and the highest priority is kept, so the cost grows
			// with the number of matches.
			do {
				result = O2MatchPriority.Max(
					result, O2MatchPriority.Create(match.Result, target.IsHeads)
				);
			} while (match.FindNext());
			return result;
		}
	}
}
