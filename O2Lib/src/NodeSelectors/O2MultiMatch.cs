/*
 * Matches a target against a normalized keyword as a whole and against each whitespace-separated
 * word, collecting the priority of every match that succeeds. Create drops empty words and any
 * word equal to the whole keyword, so a one-word keyword has no parts. The results list is cleared
 * and refilled on every BestMatch call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Collections;

namespace O2Lib.NodeSelectors
{
	public class O2MultiMatch
	{
		private readonly O2Match full;
		private readonly O2Match[] parts;
		private readonly List<O2MatchPriority> results = new List<O2MatchPriority>();

		public O2MultiMatch(string full, string[] parts)
		{
			this.full = new O2Match(full);
			this.parts = SelectList.Select(parts, i => new O2Match(i)).ToArray();
		}

		public static O2MultiMatch Create(string keyword)
		{
			keyword = KeywordUtility.NormalizeKeyword(keyword);
			string[] parts = keyword.Split().Where(i => i.Length != 0 && keyword != i).ToArray();
			return new O2MultiMatch(keyword, parts);
		}

		public O2MultiMatchPriority BestMatch(IO2MatchTarget target)
		{
			this.results.Clear();
			O2MatchPriority? fullMatchResult = this.full.BestMatch(target);
			if (fullMatchResult != null)
				this.results.Add(fullMatchResult.Value);
			foreach (O2Match part in this.parts)
			{
				O2MatchPriority? match = part.BestMatch(target);
				if (match != null)
					this.results.Add(match.Value);
			}
			return new O2MultiMatchPriority(fullMatchResult != null, this.results);
		}
	}
}
