/*
 * Forwards searches to a replaceable inner finder, so a finder chain can be built before its real
 * source is known; until Source is set, it searches an empty finder.
 */
using System;
using System.Collections.Generic;
using FrozenLib.Threading;

namespace O2Lib
{
    public sealed class FinderRef : FinderBase
    {
        private IFinder finder = EmptyFinder.GetInstance();

        public FinderRef()
        {

        }

        public IFinder Source
        {
            get
            {
                return this.finder;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.finder = value;
            }
        }

        #region FinderBase

        /// <summary>
        /// This is not an iterator, so the Source current at call time is used even if it changes
        /// during enumeration.
        /// </summary>
        protected override IEnumerable<FinderResult[]> FindImpl(INode target,
            DateTime time, string keyword)
        {
            return this.finder.Find(target, time, keyword);
        }

        protected override IFinder ApplyImpl(Func<IFinder, IFinder> apply)
        {
            return ApplyAs(this.finder, apply,
                i => new FinderRef() { Source = i });
        }

        #endregion
    }
}
