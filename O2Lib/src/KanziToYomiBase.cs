/*
 * Converts strings to kana readings and caches each reading. ToYomi normalizes every input and
 * splits it into runs of characters up to 0x80 and runs above it. Runs that KanaUtility.IsKanzi
 * accepts become keys; all other runs are turned into katakana at once. Distinct keys missing from
 * the cache go in one batch to the subclass's ToYomiImpl, whose answers are converted to katakana
 * with merged dakuten, and each input is then rebuilt from its parts. NewProcess, AsyncInput and
 * NormalizeInput help subclasses that feed keys to a child process over redirected standard input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using FrozenLib;
using FrozenLib.Algorithm.LexicalParser;
using FrozenLib.Collections;
using FrozenLib.Text;

namespace O2Lib
{
    public abstract class KanziToYomiBase : IKanziToYomi
    {
        readonly CacheDictionary<string, string> cache = new CacheDictionary<string, string>();

        protected KanziToYomiBase()
        {
        }

        public int MinCacheCount
        {
            get
            {
                return this.cache.MinCacheCount;
            }
            set
            {
                this.cache.MinCacheCount = value;
            }
        }

        public string[] ToYomi(string[] inputs)
        {
            if (inputs == null) throw new ArgumentNullException("inputs");

            // The cache itself is the lock, so concurrent calls run one after another, and each
            // call sees the cache updates of the one before.
            lock (this.cache)
            {
                var inputParts = new InputPart[inputs.Length][];
                var keySet = new HashSet<string>();
                for (var i = 0; i < inputParts.Length; i++)
                {
                    // For example, "abc漢字def" parses to ("abc", key 漢字) and ("def", no key) when
                    // IsKanzi accepts the middle run.
                    inputParts[i] = Parser.Parse(KeywordUtility.NormalizeKeyword(inputs[i]));

                    foreach (var ip in inputParts[i])
                    {
                        if (ip.Key != null) keySet.Add(ip.Key);
                    }
                }

                var yomis = new Dictionary<string, string>();
                var notFoundKeys = new HashSet<string>();
                // Each distinct key is looked up once, even if it appears in several inputs.
                foreach (var key in keySet)
                {
                    string yomiValue;
                    if (this.cache.TryGetValue(key, out yomiValue))
                    {
                        yomis[key] = yomiValue;
                    }
                    else
                    {
                        notFoundKeys.Add(key);
                    }
                }

                if (notFoundKeys.Count != 0)
                {
                    var notFoundKeyArray = notFoundKeys.ToArray();
                    var yomiArray = this.ToYomiImpl(notFoundKeyArray);
                    // ToYomiImpl must return one non-null reading per key, in matching order;
                    // anything else throws ArgumentException before the cache is changed.
                    if (notFoundKeyArray.Length != yomiArray.Length) throw new ArgumentException();
                    foreach (var output in yomiArray)
                    {
                        if (output == null) throw new ArgumentException();
                    }

                    for (var i = 0; i < yomiArray.Length; i++)
                    {
                        yomis[notFoundKeyArray[i]] = ToFullKana(yomiArray[i]);
                    }
                }

                var results = new String[inputs.Length];
                var sb = new StringBuilder();
                for (var i = 0; i < results.Length; i++)
                {
                    foreach (var ip in inputParts[i])
                    {
                        sb.Append(ip.Before);
                        if (ip.Key != null) sb.Append(yomis[ip.Key]);
                    }
                    results[i] = sb.ToString();
                    // Resets the shared builder for the next input.
                    sb.Remove(0, sb.Length);
                }

                // Cache hits are written back along with the new readings.
                foreach (var i in yomis)
                {
                    this.cache.Add(i.Key, i.Value);
                }

                return results;
            }
        }

        /// <summary>
        /// Subclass readings and runs that IsKanzi rejects both pass through here, so every output
        /// part is katakana with dakuten merged.
        /// </summary>
        private static string ToFullKana(string input)
        {
            return KanaUtility.MergeDakuten(KanaUtility.ToKatakana(input));
        }

        /// <summary>
        /// Receives distinct keys that have no cached reading and must return an array of the same
        /// length, with readings in matching positions and none null.
        /// </summary>
        protected abstract string[] ToYomiImpl(string[] inputs);

        /// <summary>
        /// Set up for redirected input and output, with no shell and no window; the caller still
        /// sets the program to run and starts it.
        /// </summary>
        protected static Process NewProcess()
        {
            return new Process
            {
                StartInfo =
                {
                    ErrorDialog = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                },
            };
        }

        /// <summary>
        /// Writes the inputs on a pool thread through BeginInvoke so the caller can read the
        /// child's output at the same time, and neither side blocks on a full pipe. Disposing the
        /// writer closes the child's input, marking its end. Write errors are swallowed.
        /// </summary>
        protected static void AsyncInput(StreamWriter writer, string[] inputs)
        {
            Action action = () =>
            {
                try
                {
                    using (writer)
                    {
                        foreach (var line in inputs) writer.WriteLine(NormalizeInput(line));
                    }
                }
                catch
                {
                }
            };

            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Tabs, carriage returns and line feeds are removed so each input stays on one line of
        /// the child's input.
        /// </summary>
        protected static string NormalizeInput(string value)
        {
            value = value.Replace("\t", "");
            value = value.Replace("\r", "");
            value = value.Replace("\n", "");

            return value;
        }

        /// <summary>
        /// Before is literal text copied to the output; Key, when not null, is a run whose reading
        /// must be looked up.
        /// </summary>
        private struct InputPart
        {
            public string Before;
            public string Key;

            public InputPart(string before)
            {
                this.Before = before;
                this.Key = null;
            }
            public InputPart(string before, string key)
            {
                // A run that IsKanzi rejects needs no lookup; it is converted to katakana and
                // appended to Before.
                if (KanaUtility.IsKanzi(key))
                {
                    this.Before = before;
                    this.Key = key;
                }
                else
                {
                    this.Before = before + KanziToYomiBase.ToFullKana(key);
                    this.Key = null;
                }
            }
        }

        /// <summary>
        /// Grammar: any number of pairs, each made of characters up to 0x80 followed by one or more
        /// characters above it, then trailing characters up to 0x80. FullMatch must consume the
        /// whole input.
        /// </summary>
        private class Parser : LLModule_char
        {
            private static readonly LLModule<char>.Grammar<InputPart[]> root;

            static Parser()
            {
                var before = ToStringSymbol(FromPredicate(IsBefore).Repeat(0, int.MaxValue));
                var key = ToStringSymbol(FromPredicate(IsKey).Repeat(1, int.MaxValue));

                var inputPart1 = Sequence(before, key, (b, k) => CreateInputPart(b, k));

                var ip = inputPart1.Repeat(0, int.MaxValue) + before.Select(CreateInputPart);

                root = ip
                    .Select(i => i.ToArray())
                    .ToGrammar();
            }

            public static InputPart[] Parse(string input)
            {
                return root.FullMatch(input);
            }

            /// <summary>
            /// 0x80 itself counts as plain text; every higher character belongs to a key run.
            /// </summary>
            private static bool IsBefore(char i)
            {
                return i <= 0x80;
            }

            private static bool IsKey(char i)
            {
                return !IsBefore(i);
            }

            private static InputPart CreateInputPart(string before)
            {
                return new InputPart(before);
            }

            private static InputPart CreateInputPart(string before, string key)
            {
                return new InputPart(before, key);
            }

            private static LLModule<char>.Symbol<string> ToStringSymbol(LLModule<char>.Symbol<IEnumerable<char>> symbol)
            {
                return symbol.Select(i => new string(i.ToArray()));
            }
        }
    }
}
