using System;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Threading;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class O2LibBindableStringTests
	{
		[Fact]
		public void ExpandReadsVariablesAndCallsFunctionModules()
		{
			ExtensionModuleAssemblies.Set(new[]
			{
				typeof(INode).Assembly,
				typeof(O2Handler.AsmKeyOfCore).Assembly,
				typeof(O2Handler.Configs.MainFinderConfig).Assembly,
			});
			Environment.SetEnvironmentVariable("O2T1_FILE", "/tmp/docs/report.txt");
			var main = WpfThread.Create();
			try
			{
				var resolver = new RootNsLookup(new BGThreads(main)).Resolver;
				var text = new BindableString("{$:UserName}|{$:Path.GetFileName(Env/%O2T1_FILE%)}|{$:UrlEncode(\"a b&c\")}");

				Assert.Equal(Environment.UserName + "|report.txt|a+b%26c", resolver.ExpandExpression(text));
			}
			finally
			{
				main.Shutdown();
			}
		}
	}
}
