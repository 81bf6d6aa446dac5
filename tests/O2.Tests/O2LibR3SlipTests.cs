/*
 * Lists three files in a temp folder through the command-line test app and checks the group filter
 * over a selection that mixes a file node with the command database root.
 */
using System;
using System.IO;
using System.Linq;
using O2Handler.LocalFileSystem;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class O2LibR3SlipTests
	{
		[Fact]
		public void SelectGroupSkipsSelectedNodesWithoutAGroup()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var app = new CmdLineUILogicTests.App();
				var resolver = app.Root.Resolver;
				foreach (var name in new[] { "alpha.txt", "beta.txt", "apple.log" })
					File.WriteAllText(Path.Combine(dir, name), name);
				var alpha = LocalFileRoot.FromFilePath(Path.Combine(dir, "alpha.txt"));
				var beta = LocalFileRoot.FromFilePath(Path.Combine(dir, "beta.txt"));
				// Targets the temp folder and waits, so its listing is in place before the group
				// command runs.
				app.Run(() => app.Logic.Target = resolver.GetNodeById(LocalFileRoot.FromFilePath(dir)));
				app.WaitForResults();

				// The command database root has no group; the text file's group still filters.
				Assert.Null(app.Run(() => NodeProperties.Group.GetValue(app.CmdDB.Root)));
				app.Run(() => app.Logic.Cmd_EnumSelectedGroup(new[] { resolver.GetNodeById(alpha), app.CmdDB.Root }));
				app.WaitForResults();
				// Results are sorted by text because their order is not asserted; apple.log is
				// left out, and the root adds nothing.
				Assert.Equal(new[] { alpha, beta }, app.Results().OrderBy(i => i.ToString()).ToArray());
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
