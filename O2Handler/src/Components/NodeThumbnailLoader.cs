/*
 * Loads thumbnails for nodes by reusing NodeImageLoaderBase at background work level, reading the
 * loader from the Thumbnail node property and caching results per NodeId in a weak dictionary
 * whose NullCacheCount is passed through.
 */
using FrozenLib.Collections;
using FrozenLib.Threading;
using O2Lib;
using static O2Lib.NodeProperties;
using System.Windows.Media;

namespace O2Handler.Components
{
	using O2Lib.Components;

	public class NodeThumbnailLoader : NodeImageLoaderBase
	{
		public NodeThumbnailLoader( NodeResolver resolver ) : base( resolver )
		{
			base.Level = WorkLevel.BG;
		}

		public int NullCacheCount { get{ return this.cache.NullCacheCount; } set{ this.cache.NullCacheCount = value; } }

		protected override ICacheDictionary<NodeId,ImageSource>	GetCache()				{ return this.cache; }
		protected override IDef<IImageLoader>	 GetLoaderProperty() 	{ return O2Handler.NodeProperties_O2Handler.Thumbnail; }

		private readonly WeakDictionaryOld<NodeId, ImageSource> cache = new WeakDictionaryOld<NodeId, ImageSource>();
	}
}
