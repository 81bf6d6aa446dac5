/*
 * Chains several node selectors. Each selector's results are yielded lazily and in order, and the
 * next one starts only after the previous is exhausted. The same targets sequence is enumerated
 * anew for each selector.
 */
using System;
using System.Collections.Generic;

namespace O2Lib.NodeSelectors {
  public class CombineNodeSelector : INodeSelector {
    readonly INodeSelector[] selectors;

    public CombineNodeSelector(
      params INodeSelector[] selectors
    ) {
      if (selectors == null) {
        throw new ArgumentNullException("selectors");
      }
      this.selectors = selectors;
    }

    public IEnumerable<FinderResult[]> Search(
      IEnumerable<NodeSelectorTarget> targets,
      string keyword
    ) {
      foreach (var s in selectors) {
        foreach (var r in s.Search(targets, keyword)) {
          yield return r;
        }
      }
    }
  }
}
