/*
 * A singleton selector whose Search yields no result sets for any targets or keyword. The private
 * constructor leaves GetInstance as the only way to obtain it.
 */
using System.Collections.Generic;

namespace O2Lib.NodeSelectors
{
    public class EmptyNodeSelector : INodeSelector
    {
        private EmptyNodeSelector()
        {
        }

        public IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword)
        {
            yield break;
        }

        private static readonly INodeSelector instance = new EmptyNodeSelector();
        public static INodeSelector GetInstance()
        {
            return instance;
        }
    }
}
