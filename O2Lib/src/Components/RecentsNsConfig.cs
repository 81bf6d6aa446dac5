using System;

namespace O2Lib.Components {
	/// <summary>
	/// <see cref="RecentsNs"/> の設定。
	/// </summary>
	public class RecentsNsConfig {
		/// <summary>
		/// 最低限保持する件数。
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <pre>負の値を指定しようとした。</pre>
		/// </exception>
		public int MinCacheCount {
			get { return minCacheCount; }
			set {
				// Zero is allowed; only negative counts are rejected.
				if (value < 0) { throw new ArgumentOutOfRangeException("value"); }

				minCacheCount = value;
			}
		}

		/// <summary>
		/// By default at least 512 recent commands are kept.
		/// </summary>
		private int minCacheCount = 512;
	}
}
