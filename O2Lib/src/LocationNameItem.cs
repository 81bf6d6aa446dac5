/*
 * Holds one step of a location path: a name and the separator that follows it, and the constructor
 * rejects null for either. ToString joins them, so ("docs", "/") gives "docs/".
 */
using System;

namespace O2Lib
{
    /// <summary>
    /// ロケーション情報を表現する構造体です。名前と区切り記号からなります。
    /// </summary>
    public struct LocationNameItem
    {
        public LocationNameItem(string name, string separator)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (separator == null) throw new ArgumentNullException("separator");

            this.Name = name;
            this.Separator = separator;
        }

        /// <summary>
        /// 名前の部分です。
        /// </summary>
        public string Name;
        /// <summary>
        /// 区切り文字の部分です。
        /// </summary>
        public string Separator;

        public override string ToString()
        {
            return this.Name + this.Separator;
        }
    }
}
