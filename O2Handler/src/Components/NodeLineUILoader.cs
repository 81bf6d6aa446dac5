/*
 * Binds the generic UILoader to node line UIs, which it builds from the given delegate.
 */
using FrozenLib;
using System;

namespace O2Handler.Components
{
    public class NodeLineUILoader : UILoader<INodeLineUI>, INodeLineUILoader
    {
        public NodeLineUILoader(Func<INodeLineUI> create) : base(create) { }
    }
}
