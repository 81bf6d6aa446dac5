using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Model;
using FrozenLib.Model.UIModel;
using FrozenLib.Threading;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.ObjectModel;
using Xunit;

namespace O2.Tests
{
	/// <summary>
	/// The results list as the command-line window and its folder preview read it.
	/// </summary>
	public class JobResultsListTests
	{
		/// <summary>
		/// The preview's path: the window's list mirrored onto the popup thread by AsyncListUIProxy
		/// (as FolderPreviewWindowThread joins them), then cut to a viewport around the focus (as
		/// NodesPreviewControl does). Up and down move the viewport one item, keeping the rest.
		/// </summary>
		[Fact]
		public void PreviewOnItsOwnThreadFollowsTheFocusAndKeepsTheOverlap()
		{
			var app = new CmdLineUILogicTests.App();
			app.Run(() =>
			{
				for (int i = 0; i < 6; i++) app.CmdDB.Root.CreateSubNode("Item" + i, UriNs.UriToNodeId("http://example.com/" + i));
			});
			app.Type("item");
			var main = app.Root.Resolver.BG.Owner;
			var popup = WpfThread.Create();
			try
			{
				int removed = 0;
				var viewport = CmdLineUILogicTests.App.On(popup, () =>
				{
					var results = new ListUIRef<FinderResult> { Source = new AsyncListUIProxy<FinderResult>(popup, main, app.Logic.ListUI) };
					var view = new FocusedListViewport<FinderResult>(results.ToFocusedList()) { ViewRadius = 1 };
					view.Items.ItemsRemoved += (sender, e) => removed += e.Length;
					return view;
				});
				// Down three times and up once, as the keyword box moves the focus.
				foreach (var down in new[] { true, true, true, false })
				{
					app.Run(() =>
					{
						if (down) app.Logic.ListUI.FocusDown(ListUIFocusMoveFlag.None);
						else app.Logic.ListUI.FocusUp(ListUIFocusMoveFlag.None);
					});
				}

				var all = app.Results();
				Assert.Equal(6, all.Length);
				Assert.Equal(2, app.Run(() => app.Logic.ListUI.FocusedIndex));
				// Work queued to the popup runs in order, so it has caught up with the moves.
				Assert.Equal(new[] { all[1], all[2], all[3] }, CmdLineUILogicTests.App.On(popup, () => viewport.Items.Select(r => r.Node.Id).ToArray()));
				Assert.Equal(1, CmdLineUILogicTests.App.On(popup, () => viewport.FocusedIndex));
				// Each move past the first window dropped one item only.
				Assert.Equal(3, CmdLineUILogicTests.App.On(popup, () => removed));
			}
			finally
			{
				popup.Shutdown();
			}
		}

		/// <summary>
		/// A selection made in the window's list reaches the preview's item with the item's own event.
		/// </summary>
		[Fact]
		public void PreviewItemTellsOfASelectionMadeInTheWindowsList()
		{
			var app = new CmdLineUILogicTests.App();
			app.Run(() => app.CmdDB.Root.CreateSubNode("Item0", UriNs.UriToNodeId("http://example.com/0")));
			app.Type("item");
			var main = app.Root.Resolver.BG.Owner;
			var popup = WpfThread.Create();
			try
			{
				int changed = 0;
				var proxy = CmdLineUILogicTests.App.On(popup, () => new AsyncListUIProxy<FinderResult>(popup, main, app.Logic.ListUI));
				// The proxy fills from the window's thread, then on its own.
				app.Run(() => 0);
				var item = CmdLineUILogicTests.App.On(popup, () => proxy.Items.Single());
				CmdLineUILogicTests.App.On(popup, () => { item.IsSelectedChanged += (sender, e) => changed++; return 0; });

				var selected = app.Run(() => app.Logic.ListUI.Items[0].IsSelected = !app.Logic.ListUI.Items[0].IsSelected);
				Assert.Equal(selected, CmdLineUILogicTests.App.On(popup, () => item.IsSelected));
				Assert.Equal(1, CmdLineUILogicTests.App.On(popup, () => changed));
			}
			finally
			{
				popup.Shutdown();
			}
		}

		/// <summary>
		/// Limited: the find holds back the results past the count the list asks for, which
		/// grows with the focus and the prefetch count.
		/// </summary>
		[Fact]
		public void LimitedFollowsTheCountTheListAsksFor()
		{
			var app = new CmdLineUILogicTests.App();
			app.Run(() =>
			{
				for (int i = 0; i < 30; i++) app.CmdDB.Root.CreateSubNode("Item" + i, UriNs.UriToNodeId("http://example.com/" + i));
			});
			app.Run(() => app.Logic.SetKeyword("item", new Caret(4)));
			var limit = DateTime.UtcNow.AddSeconds(20);
			while (!app.Run(() => app.Logic.Limited)) Assert.True(DateTime.UtcNow < limit);
			// Focus on the tenth result with the prefetch count five asks for fifteen: the list
			// is not limited while the five come, and is again once they are in.
			var seen = app.Run(() =>
			{
				var values = new List<bool>();
				app.Logic.LimitedChanged += (sender, e) => values.Add(app.Logic.Limited);
				app.Logic.ListUI.FocusAt(ListUIFocusAtFlag.Touch, 9);
				return values;
			});
			while (!app.Run(() => app.Logic.Limited)) Assert.True(DateTime.UtcNow < limit);
			Assert.Equal(new[] { false, true }, app.Run(() => seen.ToArray()));
			Assert.Equal(15, app.Results().Length);
		}
	}
}
