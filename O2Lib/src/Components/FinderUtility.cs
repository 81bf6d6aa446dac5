/*
 * Reorders batches of candidates by how well their names match a keyword, and releases results a
 * little at a time as batches arrive. IncrementalO2Sort checks its arguments and returns the
 * source unchanged when the keyword is empty. Otherwise Run scores each item with one matcher and
 * keeps unreleased items in a pending list. After each batch it hands the best of them to
 * ToResults, which sorts the list and removes what it returns. Items rank by match priority, then
 * by arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using FrozenLib.Collections;
using O2Lib.NodeSelectors;

namespace O2Lib.Components {
  public static class FinderUtility {
    public static IEnumerable<T[]> IncrementalO2Sort<T>(
      IEnumerable<T[]> source,
      Converter<T, string> toName,
      string keyword,
      double outputRate
    ) {
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      if (toName == null) {
        throw new ArgumentNullException("toName");
      }
      if (keyword == null) {
        throw new ArgumentNullException("keyword");
      }
      if (outputRate < 0.0 || 1.0 < outputRate) {
        throw new ArgumentOutOfRangeException("outputRate");
      }
      // With an empty keyword nothing is scored: batches come back in their original order, and
      // there is no final catch-all batch.
      if (keyword.Length == 0) {
        return source;
      }
      return IncrementalO2SortImpl<T>.Run(source, toName, keyword, outputRate);
    }

    static class IncrementalO2SortImpl<T> {
      public static IEnumerable<T[]> Run(
        IEnumerable<T[]> source,
        Converter<T, string> toName,
        string keyword,
        double outputRate
      ) {
        var count = 0;
        var match = O2MultiMatch.Create(keyword);
        var results = new List<Item>();
        foreach (var items in source) {
          var item = new Item();
          foreach (var value in items) {
            item = new Item();
            item.Value = value;
            item.Index = count;
            // A null value gets the lowest priority, so it sinks to the end and toName is never
            // called on it.
            if (value == null) {
              item.Priority = O2MultiMatchPriority.MinValue;
            } else {
              item.Priority = match.BestMatch(O2MatchTarget.Create(toName(value)));
            }
            results.Add(item);
            ++count;
          }
          // Pending equals count minus emitted, so output = outputRate*count - emitted, which
          // keeps cumulative output near outputRate of the items seen. With rate 0.5 and batches
          // of 10, the first batch gives 10 - 5 = 5 and the second gives 15 - 10 = 5. At rate 0,
          // everything waits for the final batch.
          var output = (int)(results.Count - count * (1.0 - outputRate));

          if (output == 0) {
            yield return EmptyArray<T>.Default;
          } else {
            yield return ToResults(results, output);
          }
        }
        // Once the source ends, every remaining item is flushed, so each scored item is returned
        // exactly once. This batch is yielded even when it is empty.
        yield return ToResults(results, int.MaxValue);
      }

      /// <summary>
      /// Sorts the whole pending list and removes the returned prefix, so the leftovers stay
      /// pending for later batches.
      /// </summary>
      static T[] ToResults(List<Item> items, int count) {
        items.Sort();
        count = Math.Min(items.Count, count);
        var buff = new T[count];
        for (int i = 0; i < buff.Length; i++) {
          buff[i] = items[i].Value;
        }
        items.RemoveRange(0, count);
        return buff;
      }

      struct Item : IComparable<Item> {
        public T Value;
        public O2MultiMatchPriority Priority;
        public int Index;

        /// <summary>
        /// The arguments are swapped so that higher priority sorts first; ties keep arrival order
        /// through Index.
        /// </summary>
        public int CompareTo(Item other) {
          var priorityResult = other.Priority.CompareTo(this.Priority);
          if (priorityResult != 0) {
            return priorityResult;
          }
          return this.Index.CompareTo(other.Index);
        }
      }
    }
  }
}
