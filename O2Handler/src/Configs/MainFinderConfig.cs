/*
 * Builds a finder from configuration in CreateFinder. The yomi match mode picks a kanji-to-reading
 * converter; when one is picked, it gets the minimum cache count and is combined with a skip-match
 * node selector. The resulting selector and the DeepFinder settings then configure a new
 * DeepFinder. Setters reject a negative cache count and a null ChaSen path, so CreateFinder can
 * use both without further checks.
 */
using System;

using O2Lib;
using NodeSelectors = O2Lib.NodeSelectors;

namespace O2Handler.Configs
{
    public class MainFinderConfig
    {
        public YomiMatchModes YomiMatchMode
        {
            get { return yomiMatchMode; }
            set { yomiMatchMode = value; }
        }

        public int MinYomiCacheCount
        {
            get { return minYomiCacheCount; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                this.minYomiCacheCount = value;
            }
        }

        public string ChaSenPath
        {
            get { return chaSenPath; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this.chaSenPath = value;
            }
        }

        public DeepFinderConfig DeepFinder
        {
            get { return deepFinder; }
            set { this.deepFinder = value; }
        }

        public IFinder CreateFinder(NodeResolver resolver)
        {
            if (resolver == null) throw new ArgumentNullException("resolver");

            IKanziToYomi k2y = null;
            // A mode not listed here leaves k2y null, so the finder falls back to the skip-match
            // selector alone.
            switch (YomiMatchMode)
            {
                case YomiMatchModes.Imm: k2y = KanziToYomiByImm.CreateDefault(); break;
                case YomiMatchModes.ChaSen: k2y = new KanziToYomiByChaSen(ChaSenPath); break;
                case YomiMatchModes.None: k2y = new KanziToYomiKanaOnly(); break;
            }

            INodeSelector ns = new NodeSelectors.SkipMatchNodeSelector();

            if (k2y != null)
            {
                k2y.MinCacheCount = MinYomiCacheCount;
                // The skip-match selector stays first, with the yomi selector added beside it
                // through CombineNodeSelector.
                ns = new NodeSelectors.CombineNodeSelector(ns, new NodeSelectors.YomiMatchNodeSelector(k2y));
            }

            return new DeepFinder(resolver, ns)
            {
                Config = DeepFinder
            };
        }

        private static string GetChaSenPathDefault()
        {
            // A pointer size of 8 bytes means a 64-bit process, where 32-bit programs are
            // installed under "Program Files (x86)".
            if (System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8)
                return @"C:\Program Files (x86)\ChaSen\chasen.exe";
            else
                return @"C:\Program Files\ChaSen\chasen.exe";
        }

        private YomiMatchModes yomiMatchMode;
        private int minYomiCacheCount = 1024;
        /// <summary>
        /// The default path is computed once for each instance, when the field initializers run.
        /// </summary>
        private string chaSenPath = GetChaSenPathDefault();
        private DeepFinderConfig deepFinder = new DeepFinderConfig();
    }
}
