/*
 * Base for finders. Find checks the keyword and defers to FindImpl. Apply lets a transform replace
 * the finder; when the transform returns null, ApplyImpl can pass it on to inner finders.
 */
using System;
using System.Collections.Generic;

namespace O2Lib {
  public abstract class FinderBase : IFinder {
    public IEnumerable<FinderResult[]> Find(INode target, DateTime time, string keyword) {
      if (keyword == null) {
        throw new ArgumentNullException("keyword");
      }
      return FindImpl(target, time, keyword);
    }

    protected abstract IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword);

    public IFinder Apply(Func<IFinder, IFinder> apply) {
      if (apply == null) {
        throw new ArgumentNullException("apply");
      }
      return apply(this) ?? ApplyImpl(apply);
    }

    protected virtual IFinder ApplyImpl(Func<IFinder, IFinder> apply) {
      return null;
    }

    /// <summary>
    /// Applies the transform to an inner finder and builds a new wrapper around the result. Null
    /// means nothing changed and is passed on as is.
    /// </summary>
    protected static IFinder ApplyAs(IFinder finder, Func<IFinder, IFinder> apply, Func<IFinder, IFinder> build) {
      if (build == null) {
        throw new ArgumentNullException("build");
      }
      var result = finder.Apply(apply);
      if (result == null) {
        return null;
      }
      return build(result);
    }
  }
}
