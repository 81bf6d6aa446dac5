/*
 * Declares read-only access to a character list, boolean list and length.
 */
using System.Collections.Generic;

namespace O2Lib.NodeSelectors
{
    public interface IO2MatchTarget
    {
        IList<char> Text { get; }

        IList<bool> IsHeads { get; }

        int FirstHitLength { get; }
    }
}
