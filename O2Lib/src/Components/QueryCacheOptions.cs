using FrozenLib;

namespace O2Lib.Components {
	/// <summary>
	/// CacheOrLoad is 0, so it is the default when no option is given.
	/// </summary>
	public enum QueryCacheOptions {
		CacheOrLoad = 0,
		CacheAndLoad = 1,
		LoadOnly = 2,

		/// <summary>
		/// Another name for CacheOrLoad: a cached value is used, otherwise it is loaded.
		/// </summary>
		UseCache = CacheOrLoad,
	}

	public delegate void QueryProeprtyCallback<T>(NullT<T> value, bool isCompleted);
}
