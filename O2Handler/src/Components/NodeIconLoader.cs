/*
 * Gives the shared node image loader its icon cache, keyed by NodeId and created once per
 * instance, and names the O2Handler Icon node property as the source of each node's image loader;
 * MinCacheCount reads and writes that cache's setting directly.
 */
using FrozenLib;
using FrozenLib.Collections;
using O2Lib;
using O2Lib.Components;
using System.Windows.Media;

namespace O2Handler.Components
{
    public class NodeIconLoader : NodeImageLoaderBase
    {
        public NodeIconLoader(NodeResolver resolver)
            : base(resolver)
        {
        }

        public int MinCacheCount
        {
            get { return cache.MinCacheCount; }
            set { cache.MinCacheCount = value; }
        }

        readonly CacheDictionaryOld<NodeId, ImageSource> cache = new CacheDictionaryOld<NodeId, ImageSource>();
        protected override ICacheDictionary<NodeId, ImageSource> GetCache()
        {
            return cache;
        }

        protected override NodeProperties.IDef<IImageLoader> GetLoaderProperty()
        {
            return NodeProperties_O2Handler.Icon;
        }
    }
}
