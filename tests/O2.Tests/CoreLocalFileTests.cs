/*
 * Lists a temporary folder through the local file namespace and finds a file in it by name.
 */
using System.IO;
using System.Linq;
using O2Handler.LocalFileSystem;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class CoreLocalFileTests
	{
		[Fact]
		public void LocalFolderListsItsFolderAndFileAndTheFileIsFoundByName()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(dir, "sub"));
				var file = Path.Combine(dir, "note.txt");
				File.WriteAllText(file, "x");
				var resolver = TestApp.CreateRoot().Resolver;

				var folder = resolver.GetNodeById(LocalFileRoot.FromFilePath(dir));
				Assert.Equal(FolderLevels.Base, folder.FolderLevel);
				var listed = folder.GetFolder(System.DateTime.MinValue).Nodes;
				// The sub-folder is listed before the file, and each has its own folder level.
				Assert.Equal(new[] { "sub", "note.txt" }, listed.Select(i => i.Name).ToArray());
				Assert.Equal(new[] { FolderLevels.Base, FolderLevels.File }, listed.Select(i => i.FolderLevel).ToArray());

				// By name, as the finder's exact-name match looks in a folder.
				var found = resolver.GetDeepNode(folder, "note.txt");
				Assert.Equal(listed[1].Id, found.Id);
				Assert.Equal(file, (string)NodeProperties.FilePath.GetValue(found));
				// The found file's parent is the folder it was looked up in.
				Assert.Equal(folder.Id, found.Parent);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
