using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrozenLib.Collections;
using O2Handler.CommandDatabase;
using O2Handler.LocalFileSystem;
using O2Handler.Wpf.Common;
using Xunit;

namespace O2.Tests
{
	public class JobCmdListTests
	{
		/// <summary>
		/// The command list window's two followers without their WPF controls: the tree follows
		/// CmdFolder.Folders, the list binds the selected folder's Items through a NotifySetRef and
		/// ToSyncSet, as CmdListWindow does.
		/// </summary>
		[Fact]
		public void TreeAndListFollowFoldersAddedMovedAndDeleted()
		{
			var root = TestApp.CreateRoot();
			var db = new CmdDB(new CmdDBXml());
			root.AddNamespace(db);
			var tools = db.Root.CreateSubFolder("Tools");

			var tree = new List<string>();
			db.Root.Folders.Added += (sender, e) => tree.Add("+" + e.Value.Name);
			db.Root.Folders.Removed += (sender, e) => tree.Add("-" + e.Value.Name);

			var items = new NotifySetRef<CmdBase>();
			var list = NotifySetSourceBinder.Bind(items.ToSyncSet(i => i.Name));
			items.Source = db.Root.Items;
			Assert.Equal(new[] { "Tools" }, list.ToArray());

			var games = db.Root.CreateSubFolder("Games");
			db.Root.CreateSubNode("Editor", LocalFileRoot.FromFilePath(Path.GetTempPath()));
			Assert.Equal(new[] { "Editor", "Games", "Tools" }, list.OrderBy(n => n).ToArray());

			games.MoveTo(tools);
			tools.Delete();
			Assert.Equal(new[] { "+Games", "-Games", "-Tools" }, tree.ToArray());
			Assert.Equal(new[] { "Editor" }, list.ToArray());

			// Selecting the trash swaps the list to its items; the folder moved in comes along.
			items.Source = db.Trash.Items;
			Assert.Equal(new[] { "Tools" }, list.ToArray());
			Assert.Same(games, tools.Folders.Single());
			items.ClearSource();
			Assert.Empty(list);
		}
	}
}
