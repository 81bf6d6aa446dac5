/*
 * Copies a keyword into a character list and flags which characters begin a segment, judged by
 * each character's type compared with the previous one.
 */
namespace O2Lib.NodeSelectors
{
    using System;
    using System.Collections.Generic;
    using System.Security;

    public class O2MatchTarget : IO2MatchTarget
    {
        private IList<char> text;
        private IList<bool> isHeads;

        /// <summary>
        /// ToCharType takes each character by ref, so it may rewrite the copy in text while the
        /// keyword string stays unchanged. A character starts a segment when its type differs from
        /// the previous one, unless it is Other or lowercase after uppercase. If capitals map to
        /// AlphaUpper and lowercase letters to AlphaLower, "fooBar" marks heads at 0 and 3.
        /// </summary>
        public static O2MatchTarget Create(string keyword)
        {
            if (keyword == null) throw new ArgumentNullException("keyword");

            if (keyword.Length == 0) throw new ArithmeticException();

            var text = new char[keyword.Length];
            var isHeads = new bool[keyword.Length];
            keyword.CopyTo(0, text, 0, keyword.Length);
            var prev = KeywordUtility.ToCharType(ref text[0]);
            isHeads[0] = true;
            for (int index = 1; index < keyword.Length; index++)
            {
                var current = KeywordUtility.ToCharType(ref text[index]);
                if (prev == current || current == KeywordUtility.CharType.Other ||
                    (current == KeywordUtility.CharType.AlphaLower && prev == KeywordUtility.CharType.AlphaUpper))
                {
                    isHeads[index] = false;
                }
                else
                {
                    isHeads[index] = true;
                }
                prev = current;
            }
            return new O2MatchTarget(text, isHeads);
        }

        /// <summary>
        /// The lists are stored as given, not copied, and must have the same length.
        /// </summary>
        public O2MatchTarget(IList<char> text, IList<bool> isHeads)
        {
            if (text == null) throw new ArgumentNullException("text");
            if (isHeads == null) throw new ArgumentNullException("isHeads");
            if (text.Count != isHeads.Count) throw new ArgumentException();

            this.text = text;
            this.isHeads = isHeads;
        }

        public IList<char> Text
        {
            get { return text; }
        }

        public IList<bool> IsHeads
        {
            get { return isHeads; }
        }

        public int FirstHitLength
        {
            get { return int.MaxValue; }
        }
    }
}
