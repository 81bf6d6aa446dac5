/*
 * Checks that one expansion of a bindable string fills in a variable, a path function applied to
 * an environment variable, and URL encoding.
 */
using System;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class O2LibBindableStringTests
	{
		[Fact]
		public void ExpandReadsVariablesAndCallsFunctionModules()
		{
			Environment.SetEnvironmentVariable("O2T1_FILE", "/tmp/docs/report.txt");
			var resolver = TestApp.CreateRoot().Resolver;
			var text = new BindableString("{$:UserName}|{$:Path.GetFileName(Env/%O2T1_FILE%)}|{$:UrlEncode(\"a b&c\")}");

			Assert.Equal(Environment.UserName + "|report.txt|a+b%26c", resolver.ExpandExpression(text));
		}
	}
}
