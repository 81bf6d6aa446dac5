/*
 * Finder whose search yields no result groups for any input, shared as one instance through
 * GetInstance because its constructor is private.
 */
using System;
using System.Collections.Generic;

namespace O2Lib {
	/// <summary>
	/// 常に空のファインダ。
	/// </summary>
	public class EmptyFinder : FinderBase {
		private static readonly IFinder instance = new EmptyFinder();

		/// <summary>
		/// 常に空のファインダを得る。
		/// </summary>
		public static IFinder GetInstance() {
			return instance;
		}

		// singleton
		private EmptyFinder() {
		}

		protected override IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword) {
			yield break;
		}
	}
}
