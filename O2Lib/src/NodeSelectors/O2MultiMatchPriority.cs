/*
 * Combines several O2MatchPriority values into one sortable key and orders such keys field by
 * field. The constructor copies each item's NoHeadCount, MaxLength and FirstHitFirst into parallel
 * arrays and keeps only the smallest TargetLength. CompareTo then checks full match, the per-item
 * arrays, the item count and the target length in a fixed order, and returns at the first
 * difference.
 */
using FrozenLib.Collections;
using O2Lib.NodeSelectors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O2Lib.NodeSelectors
{
    public struct O2MultiMatchPriority : IComparable<O2MultiMatchPriority>
    {
        private readonly bool isFullMatch;
        private readonly int[] NoHeadCount;
        private readonly int[] MaxLength;
        private readonly bool[] FirstHitFirst;
        private readonly int TargetLength;

        public static readonly O2MultiMatchPriority MinValue = new O2MultiMatchPriority(
            false,
            EmptyList<O2MatchPriority>.Default);

        public O2MultiMatchPriority(bool isFullMatch, IList<O2MatchPriority> items)
        {
            this.isFullMatch = isFullMatch;
            this.NoHeadCount = new int[items.Count];
            this.MaxLength = new int[items.Count];
            this.FirstHitFirst = new bool[items.Count];
            // Starts at int.MaxValue so the loop's Math.Min keeps the smallest item's value; with
            // no items, as in MinValue, it stays there.
            this.TargetLength = int.MaxValue;

            for (int i = 0; i < items.Count; i++)
            {
                this.NoHeadCount[i] = items[i].NoHeadCount;
                this.MaxLength[i] = items[i].MaxLength;
                this.FirstHitFirst[i] = items[i].FirstHitFirst;
                this.TargetLength = Math.Min(this.TargetLength, items[i].TargetLength);
            }
        }

        public int CompareTo(O2MultiMatchPriority other)
        {
            int result;

            if (CompareImpl(this.isFullMatch, other.isFullMatch, out result))
                return result;

            // A lower NoHeadCount at the first differing index ranks higher, hence the negation:
            // [0,2] against [1,0] compares as -1 and is returned as 1.
            if (CompareImpl(this.NoHeadCount, other.NoHeadCount, out result))
                return -result;

            // Reached only when the shared prefix of NoHeadCount is equal; the key built from more
            // items then ranks higher.
            if (CompareImpl(this.NoHeadCount.Length, other.NoHeadCount.Length, out result))
                return result;

            if (CompareImpl(this.MaxLength, other.MaxLength, out result))
                return result;

            if (CompareImpl(this.FirstHitFirst, other.FirstHitFirst, out result))
                return result;

            // Negated as NoHeadCount, so the shorter target ranks higher, as in O2MatchPriority.
            if (CompareImpl(this.TargetLength, other.TargetLength, out result))
                return -result;

            return result;
        }

        private static bool CompareImpl<T>(T left, T right, out int result)
        {
            result = Comparer<T>.Default.Compare(left, right);

            result = FixResult(result);

            return result != 0;
        }

        /// <summary>
        /// Compares only up to the shorter array's length, so an equal prefix counts as equal;
        /// CompareTo checks the item count separately for that reason.
        /// </summary>
        private static bool CompareImpl<T>(T[] left, T[] right, out int result)
        {
            int length = Math.Min(left.Length, right.Length);

            result = 0;

            for (int i = 0; i < length; i++)
            {
                result = Comparer<T>.Default.Compare(left[i], right[i]);

                result = FixResult(result);

                if (result != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps any comparer result to -1, 0 or 1 so that negating it in CompareTo cannot
        /// overflow.
        /// </summary>
        private static int FixResult(int result)
        {
            if (result < 0)
                return -1;

            if (result > 0)
                return 1;

            return result;
        }
    }
}
