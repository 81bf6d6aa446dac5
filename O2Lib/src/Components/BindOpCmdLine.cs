using System;
using System.Collections;
using System.Collections.Generic;

namespace O2Lib.Components {
	/// <summary>
	/// <see cref="CmdLine"/> の a &gt; b &lt; c &gt; d... 形式への対応。
	/// </summary>
	public class BindOpCmdLine : OpCmdLine<CmdLine>, IUITab, IDisposable {
		private readonly NodeResolver resolver;
		private readonly IFinder defaultFinder;
		private readonly INode defaultTarget;

		/// <summary>
		/// <see cref="CmdLine"/> の a &gt; b &lt; c &gt; d... 形式への対応。
		/// </summary>
		/// <param name="resolver">全般に使用する <see cref="NodeResolver"/>。</param>
		/// <param name="defaultFinder">全般に使用する <see cref="IFinder"/>。</param>
		/// <param name="defaultTarget">開始点の <see cref="INode"/>。</param>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="resolver"/> 又は <paramref name="defaultFinder"/>
		/// 又は <paramref name="defaultTarget"/> が null。</pre>
		/// </exception>
		public BindOpCmdLine(NodeResolver resolver, IFinder defaultFinder, INode defaultTarget) {
			if (resolver == null) { throw new ArgumentNullException("resolver"); }
			if (defaultFinder == null) { throw new ArgumentNullException("defaultFinder"); }
			if (defaultTarget == null) { throw new ArgumentNullException("defaultTarget"); }

			this.resolver = resolver;
			this.defaultFinder = defaultFinder;
			this.defaultTarget = defaultTarget;

			// Only the characters < and > split the line into parts.
			Init(opList);
		}

		/// <summary>
		/// &lt; 含まれる部分を互いの先頭に持つように並び替える。
		/// </summary>
		public IEnumerable<int> GetRelocatedParts() {
			int begin = 0;
			int count = Parts.Count;
			for (int i = 0; i < count; i++) {
				// Each run of parts ending in > or at the last part is given back in reverse, so
				// the part after < comes first. Example: with operators a > b < c and d after
				// that, the order is 0, 2, 1, 3.
				if (i == count - 1 || GetOp(i) == '>') {
					for (int j = i; j >=  begin; j--) {
						yield return j;
					}
					begin = i + 1;
				}
			}
		}

		/// <summary>
		/// <see cref="ToRelocatedIndex"/> の逆演算。
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <pre><paramref name="index"/> が <see cref="CmdLineContainer{TCmdLine}"/> 範囲外を示す。</pre>
		/// </exception>
		public int FromRelocatedIndex(int index) {
			int count = 0;
			foreach (int i in GetRelocatedParts()) {
				if (count == index) {
					return i;
				}
				count++;
			}
			// Thrown when the index is at or past the number of parts.
			throw new ArgumentOutOfRangeException("index");
		}

		/// <summary>
		/// <see cref="FromRelocatedIndex"/> の逆演算。
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <pre><paramref name="part"/> が <see cref="CmdLineContainer{TCmdLine}"/> 範囲外を示す。</pre>
		/// </exception>
		public int ToRelocatedIndex(int part) {
			int count = 0;
			foreach (int i in GetRelocatedParts()) {
				if (part == i) {
					return count;
				}
				count++;
			}
			// Thrown when the part is not found among the reordered indexes.
			throw new ArgumentOutOfRangeException("part");
		}

		/// <summary>
		/// 使用する演算子。
		/// </summary>
		private static readonly char[] opList = "<>".ToCharArray();

		/// <summary>
		/// <see cref="CmdLine"/> 調整用。
		/// </summary>
		protected override CmdLine NewPart(CmdLine prev, char op) {
			var cmdLine = new CmdLine(resolver);
			cmdLine.Finder = defaultFinder;
			INode target;
			// After <, the new part starts from the previous part's current target; after > or at
			// the start it starts from the default target.
			if (op == '<' && prev != null) {
				target = prev.Target;
			} else {
				target = defaultTarget;
			}
			cmdLine.MoveTo(target);
			return cmdLine;
		}
	}
}
