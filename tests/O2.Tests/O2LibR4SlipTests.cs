/*
 * Checks that when "ab" matches two targets equally, the best match on the shorter target compares
 * greater.
 */
using O2Lib.NodeSelectors;
using Xunit;

namespace O2.Tests
{
	public class O2LibR4SlipTests
	{
		[Fact]
		public void MultiMatchRanksTheShorterOfTwoEqualMatchesHigher()
		{
			var match = O2MultiMatch.Create("ab");
			var shorter = match.BestMatch(O2MatchTarget.Create("ab"));
			var longer = match.BestMatch(O2MatchTarget.Create("abcd"));

			Assert.True(shorter.CompareTo(longer) > 0);
		}
	}
}
