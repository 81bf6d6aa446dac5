/*
 * Covers the command database: creating a folder and a command raises change events and makes the
 * command resolvable by id; the XML round trip keeps names, numbers, description and link target;
 * deleting goes through the trash; and invalid moves or deletes throw.
 */
using System;
using System.IO;
using System.Linq;
using FrozenLib.IO;
using O2Handler.CommandDatabase;
using O2Handler.LocalFileSystem;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class CoreCommandDatabaseTests
	{
		[Fact]
		public void AddedFolderAndCommandSurviveTheCmdDBXmlRoundTripAndResolveById()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var root = TestApp.CreateRoot();
				var db = new CmdDB(new CmdDBXml());
				root.AddNamespace(db);
				int changes = 0;
				db.DescendantChanged += (sender, e) => changes++;

				var target = LocalFileRoot.FromFilePath(Path.Combine(dir, "tool.exe"));
				var folder = db.Root.CreateSubFolder("Tools");
				var cmd = folder.CreateSubNode("Editor", target);
				cmd.Description = "edits";
				Assert.True(changes > 0);
				// The command resolves by id because the database was added to the root as a
				// namespace.
				Assert.Same(cmd, root.Resolver.GetNodeById(cmd.Id));

				var file = LocalPath.Parse(Path.Combine(dir, "cmddb.xml"));
				IOUtility.SaveTo(db.ToXml(), file);
				// The loaded copy is not added to any root, so it is compared only by values.
				var loaded = new CmdDB(IOUtility.LoadFrom<CmdDBXml>(file));

				var loadedFolder = loaded.Root.Folders.Single();
				Assert.Equal("Tools", loadedFolder.Name);
				// Folder numbers are saved, so the reloaded folder keeps its NO.
				Assert.Equal(folder.NO, loadedFolder.NO);
				var loadedCmd = (CmdNode)loadedFolder.Items.Single();
				Assert.Equal("Editor", loadedCmd.Name);
				Assert.Equal("edits", loadedCmd.Description);
				Assert.Equal(target, loadedCmd.LinkTarget);
				Assert.Equal(cmd.Id, loadedCmd.Id);
				Assert.Equal(FolderLevels.Command, loadedCmd.FolderLevel);

				// Numbering goes on after the saved last number.
				Assert.True(loaded.Root.CreateSubFolder("Next").NO > cmd.NO);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DeleteMovesToTheTrashThenDropsAndAFolderCannotMoveIntoItself()
		{
			var root = TestApp.CreateRoot();
			var db = new CmdDB(new CmdDBXml());
			root.AddNamespace(db);
			var folder = db.Root.CreateSubFolder("A");
			var inner = folder.CreateSubFolder("B");
			var cmd = folder.CreateSubNode("c", LocalFileRoot.FromFilePath(Path.GetTempPath()));

			// The first Delete moves the command to the trash, and a second Delete drops it
			// completely.
			cmd.Delete();
			Assert.Same(db.Trash, cmd.Owner);
			Assert.False(cmd.IsExists);
			cmd.Delete();
			Assert.Null(cmd.Owner);
			Assert.Null(root.Resolver.GetNodeById(cmd.Id));

			// A folder cannot move into its own sub-folder; CanMoveTo reports false and MoveTo
			// throws.
			Assert.False(folder.CanMoveTo(inner));
			Assert.Throws<ArgumentException>(() => folder.MoveTo(inner));
			// The root folder cannot be deleted.
			Assert.Throws<InvalidOperationException>(() => db.Root.Delete());
		}
	}
}
