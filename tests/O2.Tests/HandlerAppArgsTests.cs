/*
 * Parses command-line arguments into AppArgs: -Name=value options, a bare -Flag switch and a bare
 * token taken as the target. Unknown options, bad switch values and a value option given no value
 * throw ArgumentException or a subclass.
 */
using System;
using FrozenLib.Framework.AppServer;
using O2Handler;
using Xunit;

namespace O2.Tests
{
	public class HandlerAppArgsTests
	{
		[Fact]
		public void CommandLineFillsAppArgsFromEachOptionAndABareTarget()
		{
			var a = new AppArgs();
			// Each option fills its property, and the bare "C:\Tools" becomes Target.
			CommandLineParser.Parse(a, new[] { "-Keyword=note pad", "-Invoke=Open:C:\\a=b.txt", "-CloseNow", "C:\\Tools" });
			Assert.Equal("C:\\Tools", a.Target);
			Assert.Equal("note pad", a.Keyword);
			// Only the first '=' ends the option name.
			Assert.Equal("Open:C:\\a=b.txt", a.Invoke);
			Assert.True(a.CloseNow);

			var b = new AppArgs();
			CommandLineParser.Parse(b, new[] { "-Target=http://example.com/" });
			Assert.Equal("http://example.com/", b.Target);
			Assert.False(b.CloseNow);
		}

		[Fact]
		public void BadOptionIsRejected()
		{
			Assert.ThrowsAny<ArgumentException>(() => CommandLineParser.Parse(new AppArgs(), new[] { "-Open=x" }));
			Assert.ThrowsAny<ArgumentException>(() => CommandLineParser.Parse(new AppArgs(), new[] { "-CloseNow=maybe" }));
			// Target needs a value, so the bare -Target is rejected.
			Assert.ThrowsAny<ArgumentException>(() => CommandLineParser.Parse(new AppArgs(), new[] { "-Target" }));
		}
	}
}
