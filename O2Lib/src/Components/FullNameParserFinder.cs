/*
 * Looks a keyword up as a node by parsing it as a full name and asking the resolver for the node
 * with the resulting id. A match gives one group with a single result, and nothing is given while
 * the target is in an input context. The result's location text is the node's LocationFullName
 * when present, otherwise the keyword itself.
 */
using System;
using System.Collections.Generic;

namespace O2Lib.Components {
	/// <summary>
	/// <see cref="NodeId"/> のパースを試みるファインダ。
	/// </summary>
	public sealed class FullNameParserFinder : FinderBase {
		private readonly NodeResolver resolver;
		private readonly FullNameParserModules parser;

		/// <summary>
		/// <see cref="FullNameParserFinder"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="resolver"/> 又は <paramref name="parser"/> が null。</pre>
		/// </exception>
		public FullNameParserFinder(NodeResolver resolver, FullNameParserModules parser) {
			if (resolver == null) { throw new ArgumentNullException("resolver"); }
			if (parser == null) { throw new ArgumentNullException("parser"); }

			this.resolver = resolver;
			this.parser = parser;
		}

		protected override IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword) {
			// パースを始めると入力中だけに変になってくのでパス
			if (NodeProperties.IsInputContext.GetValue(target)) { yield break; }

			// If the parsed id does not lead to a node, the search ends with no results.
			var node = resolver.GetNodeById(parser.ParseFullName(keyword));
			if (node == null) { yield break; }

			string fullName;
			NodeProperties.LocationFullName.TryGetValue(node, out fullName);

			// locはNodeIdで与えらえることが前提なので
			// 取得できないならキーワードをそのまま渡しておく
			fullName = fullName ?? keyword;

			// IsHashKeyableしない主な理由はLocWeightが上がることによる影響回避。
			yield return new FinderResult[]{
				new FinderResult(null, node, fullName, false),
			};
		}

	}
}
