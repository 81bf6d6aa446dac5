/*
 * Checks that the default KanaToAlpha table spells katakana in Latin letters, doubling the
 * following consonant for a small tsu.
 */
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class KanaToAlphaTests
	{
		[Fact]
		public void ShippedTableSpellsKatakanaWithDoubledConsonantForSmallTsu()
		{
			var kanaToAlpha = new KanaToAlpha();
			Assert.Equal("kakkou", kanaToAlpha.ToAlpha("カッコウ"));
			Assert.Equal("toukyou", kanaToAlpha.ToAlpha("トウキョウ"));
		}
	}
}
