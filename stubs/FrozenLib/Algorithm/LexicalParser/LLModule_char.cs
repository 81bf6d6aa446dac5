// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Text.RegularExpressions;

namespace FrozenLib.Algorithm.LexicalParser
{
	/// <summary>
	/// Grammar module over characters: adds regex symbols to <see cref="LLModule{T}"/>.
	/// </summary>
	public class LLModule_char : LLModule<char>
	{
		protected LLModule_char()
		{
		}

		/// <summary>
		/// The regex matched at the current position, greedily as the regex itself decides.
		/// </summary>
		public static Symbol<Match> FromRegex(string pattern)
		{
			if (pattern == null) throw new ArgumentNullException("pattern");
			var regex = new Regex(@"\G(?:" + pattern + ")", RegexOptions.Compiled);
			return FromMatch((Input input, int position, out int end, out Match value) =>
			{
				if (input.Text == null) input.Text = new string(input.Items);
				value = regex.Match(input.Text, position);
				end = position + value.Length;
				return value.Success;
			});
		}
	}

	/// <summary>
	/// Entry point of the lexical parser modules.
	/// </summary>
	public static class LexicalParser
	{
		/// <summary>
		/// The same module as the top-level <see cref="global::FrozenLib.Algorithm.LexicalParser.LLModule_char"/>.
		/// </summary>
		public class LLModule_char : global::FrozenLib.Algorithm.LexicalParser.LLModule_char
		{
			protected LLModule_char()
			{
			}
		}
	}
}
