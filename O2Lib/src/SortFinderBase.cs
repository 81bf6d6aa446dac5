/*
 * Base for sorting finders. When given another sort finder, it wraps that finder's source instead,
 * so the new ordering replaces the old one and sort wrappers never nest.
 */
using System;
using FrozenLib;
using FrozenLib.Threading;
using FrozenLib.Collections;

namespace O2Lib
{
    public abstract class SortFinderBase : FinderBase
    {
        protected readonly IFinder finder;

        public SortFinderBase(IFinder finder)
        {
            if (finder == null)
                throw new ArgumentNullException("finder");

            var f = finder as SortFinderBase;
            if (f == null)
                this.finder = finder;
            else this.finder = f.finder;
        }
    }
}
