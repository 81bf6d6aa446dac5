using System;
using System.IO;
using System.Threading;
using O2Handler.LocalFileSystem;
using O2Lib;
using O2Lib.Namespaces;
using Xunit;

namespace O2.Tests
{
	public class JobRunExecutableTests
	{
		/// <summary>
		/// Job 4: an executable with arguments and variables, opened through the method node Open
		/// with its argument as Enter runs a command (Method/Open with the parts' selections).
		/// </summary>
		[Fact]
		public void OpenStartsTheProgramWithTheExpandedCommandLine()
		{
			const string shell = "/bin/sh";
			if (!File.Exists(shell)) return;
			var dir = TestApp.CreateTempFolder();
			try
			{
				var resolver = TestApp.CreateRoot().Resolver;
				var info = LocalFileExecuteInfo.FromBindableStrings(BindableString.Escape(shell), "-c \"echo {$:UserName} {1} > marker.txt\"");
				info.WorkingDirectory = BindableString.Escape(dir);
				var tool = resolver.GetNodeById(info.ToNodeId());
				var open = resolver.GetNodeById(NodeMethods.Open.MethodNsNodeId);
				var errors = 0;

				var method = resolver.ResolveMethod(open, NodeMethods.Open, new[] { new[] { tool }, new INode[] { new InputTextNsNode("hello") } });
				method.Error += (sender, e) => errors++;
				method.Invoke();

				var marker = Path.Combine(dir, "marker.txt");
				for (var i = 0; i < 500 && (!File.Exists(marker) || new FileInfo(marker).Length == 0); i++)
					Thread.Sleep(10);
				Assert.Equal(0, errors);
				Assert.Equal(Environment.UserName + " hello\n", File.ReadAllText(marker));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
