using System.IO;
using FrozenLib.IO;
using O2Handler;
using O2Handler.LocalFileSystem;
using Xunit;

namespace O2.Tests
{
	public class CoreCommandPickingTests
	{
		[Fact]
		public void DroppedFilesBecomeCommandsThroughTheirFileExtensions()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var plain = Path.Combine(dir, "readme.txt");
				File.WriteAllText(plain, "x");
				var cmdFile = LocalPath.Parse(Path.Combine(dir, "build.o2cmd"));
				var saved = new CmdInfo(null, LocalFileRoot.FromFilePath(plain));
				saved.SaveTo(cmdFile);
				var resolver = TestApp.CreateRoot().Resolver;

				// As the file importer calls it for each dropped path.
				var picking = CmdInfoPicking.Create(resolver, LocalFileRoot.FromFilePath(plain));
				Assert.Equal("readme.txt", picking.Items[0].Name);
				Assert.Equal(LocalFileRoot.FromFilePath(plain), picking.Items[0].LinkTarget);

				// A command file gives its saved command, named after the file, then the file itself.
				picking = CmdInfoPicking.Create(resolver, LocalFileRoot.FromFilePath(cmdFile));
				Assert.Equal(2, picking.Items.Length);
				Assert.Equal("build", picking.Items[0].Name);
				Assert.Equal(saved.LinkTarget, picking.Items[0].LinkTarget);
				Assert.Equal(LocalFileRoot.FromFilePath(cmdFile), picking.Items[1].LinkTarget);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
