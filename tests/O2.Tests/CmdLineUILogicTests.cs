/*
 * Drives the command-line logic end to end through the App harness, which builds a resolver root,
 * a command database, histories, recents, a key table and one logic with its tabs. Every call on
 * the logic is queued to the resolver's main thread and waited for. Typing sets the keyword and
 * then polls Running until the find ends. Pressing a key goes through OnKeyDown to the key
 * commands bound in App. Assertions read the node ids of the list items. Errors the logic raises
 * are collected as messages, not thrown, so tests count them. File tests work in a temporary
 * folder that is deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Input;
using FrozenLib.Threading;
using O2Handler.CommandDatabase;
using O2Handler.Components;
using O2Handler.Components.KeyCommands;
using O2Handler.Configs;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Components;
using O2Lib.UI;
using Xunit;

namespace O2.Tests
{
	/// <summary>
	/// The command-line logic that the window drives, joined as Program.OnInit and ApplyConfig
	/// join it, and called on the main thread as the window calls it.
	/// </summary>
	public class CmdLineUILogicTests
	{
		#region Jobs

		[Fact]
		public void TypedKeywordListsKeyHistoryFirstThenTheMatchingCommands()
		{
			var app = new App();
			var db = app.CmdDB.Root;
			var paint = app.Run(() => db.CreateSubNode("Paint", UriNs.UriToNodeId("http://example.com/paint")));
			var notes = app.Run(() => db.CreateSubNode("My Notes", UriNs.UriToNodeId("http://example.com/notes")));
			var notepad = app.Run(() => db.CreateSubNode("Notepad", UriNs.UriToNodeId("http://example.com/notepad")));
			// Records a history entry for the keyword "note" that points at Paint, although
			// Paint's name does not contain "note", so the test can tell a history hit from a name
			// match.
			app.Run(() => ((ICmdRecorder)app.Histories).Record(db, "note", new[] { new FinderResult(null, paint) }));

			app.Type("note");

			// The history hit Paint leads, and the name matches Notepad and My Notes follow in the
			// order the finders give.
			Assert.Equal(new[] { paint.Id, notepad.Id, notes.Id }, app.Results());
			// The first result is focused and selected, ready for Enter.
			Assert.Equal(0, app.Run(() => app.Logic.ListUI.FocusedIndex));
		}

		[Fact]
		public void EnterRunsTheSelectedCommandAndHistoryAndRecentsRecordIt()
		{
			var app = new App();
			var ping = app.Run(() => app.CmdDB.Root.CreateSubNode("Ping", App.PingId));
			app.Type("pin");
			Assert.Equal(new[] { ping.Id }, app.Results());

			// Press returns OnKeyDown's result, which is true here because Enter was handled.
			Assert.True(app.Press(Key.Return));

			Assert.Equal(1, app.Pings);
			Assert.Empty(app.Errors);
			// The history is looked up by the same keyword "pin", and its single entry's LastID is
			// the command that ran.
			var history = app.Histories.GetHistory(app.CmdDB.Root, false).Search(app.CmdDB.Root, "pin");
			Assert.Equal(ping.Id, history.Single().LastID);
			// Recents hold exactly one item, the command run by Enter.
			Assert.Equal(ping.Id, app.Recents.ToXml().Items.Single().Id.ToNodeId());
		}

		[Fact]
		public void EnterFolderGoBackAndForwardAndSwitchTabs()
		{
			var app = new App();
			var db = app.CmdDB.Root;
			var tools = app.Run(() => db.CreateSubFolder("Tools"));
			var hammer = app.Run(() => tools.CreateSubNode("Hammer", UriNs.UriToNodeId("http://example.com/hammer")));
			// "too" matches the Tools folder, which becomes the selected result.
			app.Type("too");

			// Space enters the selected folder, as the keyword box does.
			app.Run(() => app.Logic.DoEnter());
			Assert.Same(tools, app.Run(() => app.Logic.Target));
			// Entering starts a new find inside the folder, so the test waits before reading the
			// list.
			app.WaitForResults();
			Assert.Equal(new[] { hammer.Id }, app.Results());

			// Alt+Left is bound in App to MoveBack; going back restores both the earlier target
			// and the keyword "too".
			Assert.True(app.Press(Key.Left, ModifierKeys.Alt));
			Assert.Same(db, app.Run(() => app.Logic.Target));
			Assert.Equal("too", app.Run(() => app.Logic.Keyword));
			Assert.True(app.Press(Key.Right, ModifierKeys.Alt));
			Assert.Same(tools, app.Run(() => app.Logic.Target));

			// A new tab starts at the default target and comes first; the old one is kept.
			app.Run(() => app.Logic.UITabs.ActivateNewTab());
			Assert.Same(db, app.Run(() => app.Logic.Target));
			// The new tab sits at index 0, so the next tab is the old one, which kept Tools as its
			// target.
			app.Run(() => app.Logic.UITabs.ActivateNextTab());
			Assert.Same(tools, app.Run(() => app.Logic.Target));
			Assert.Equal(2, app.Run(() => app.Logic.UITabs.Tabs.Count));
			Assert.Empty(app.Errors);
		}

		#endregion

		#region Run

		[Fact]
		public void RunErrorsGoToTheErrorEventAndNothingRuns()
		{
			var app = new App();
			var ping = app.Run(() => app.CmdDB.Root.CreateSubNode("Ping", App.PingId));

			// The method fails: its message reaches the error view.
			app.PingFailure = "ping failed";
			app.Type("pin");
			// Enter counts as handled even though the run fails; the exception's message arrives
			// through the Error event.
			Assert.True(app.Press(Key.Return));
			Assert.Equal(new[] { "ping failed" }, app.Errors.ToArray());

			// Nothing matches: Enter runs nothing and reports an error.
			app.PingFailure = null;
			app.Type("zzz");
			Assert.Empty(app.Results());
			Assert.True(app.Press(Key.Return));
			// The empty list gives a second error, and nothing runs.
			Assert.Equal(2, app.Errors.Count);

			// A key command whose verb does not exist reports an error too.
			app.Run(() => app.Keys.Add(new KeyTrigger(new KeySet(Key.F2, ModifierKeys.None), false),
				new KeyExecute(ApplicationNode.RootNodeId.CreateSubId("Missing"), ArgumentsModes.Nothing, CmdRecordModes.Dont)));
			// F2 is handled even though its verb does not resolve, and it adds the third error.
			Assert.True(app.Press(Key.F2));
			Assert.Equal(3, app.Errors.Count);
			// F3 has no binding, so OnKeyDown returns false and no error is added.
			Assert.False(app.Press(Key.F3));

			// Ping throws before counting, and the later presses run nothing, so the count stays
			// zero.
			Assert.Equal(0, app.Pings);
		}

		[Fact]
		public void WithoutATimeoutSetTheSelectionIsWaitedFor()
		{
			var app = new App();
			var ping = app.Run(() => app.CmdDB.Root.CreateSubNode("Ping", App.PingId));
			var nodes = app.Run(() =>
			{
				// A second logic is built on the same tabs but is given no Timeout, unlike App's
				// logic, which gets the config's SelectedCompletedTimeout.
				var logic = new CmdLineUILogic(app.Root.Resolver, app.Keys) { UITabs = app.Logic.UITabs };
				logic.SetKeyword("pin", new Caret(3));
				// No WaitForResults comes before this call, so the ping result can only come from
				// this call waiting for the selection itself.
				return logic.GetActivePartSelectedNodes();
			});
			Assert.Equal(new[] { ping.Id }, nodes.Select(i => i.Id).ToArray());
		}

		#endregion

		#region Navigate

		[Fact]
		public void SortSelectGroupAndReloadWorkOnTheEnteredFolder()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var app = new App();
				// The write times are set to 2020, 2022 and 2021, which fixes the order of the
				// sort checks below.
				var alpha = Touch(dir, "alpha.txt", 2020);
				var beta = Touch(dir, "beta.txt", 2022);
				var apple = Touch(dir, "apple.log", 2021);
				// The Docs command links to the folder's node id, so entering it enters the
				// folder.
				var docs = app.Run(() => app.CmdDB.Root.CreateSubNode("Docs", LocalFileRoot.FromFilePath(dir)));
				app.Type("docs");
				// Alt+Down is bound to Enter with the selection as its argument.
				Assert.True(app.Press(Key.Down, ModifierKeys.Alt));
				// The command is a link: the folder it leads to is entered.
				Assert.Equal(LocalFileRoot.FromFilePath(dir), app.Run(() => app.Logic.Target.Id));
				Assert.Equal("", app.Run(() => app.Logic.Keyword));

				Assert.True(app.Press(Key.T, ModifierKeys.Control));
				app.WaitForResults();
				// Newest first gives beta (2022), apple (2021), alpha (2020).
				Assert.Equal(new[] { beta, apple, alpha }, app.Results());
				Assert.True(app.Press(Key.T, ModifierKeys.Control | ModifierKeys.Shift));
				app.WaitForResults();
				// Oldest first reverses the list, so alpha, the oldest file, is focused at the
				// top.
				Assert.Equal(new[] { alpha, apple, beta }, app.Results());

				// The group of the selected file (its extension) filters the list, all selected.
				Assert.Equal(alpha, app.Run(() => app.Logic.ListUI.FocusedItem.Value.Node.Id));
				Assert.True(app.Press(Key.G, ModifierKeys.Control));
				app.WaitForResults();
				// The group of alpha is .txt, so only alpha and beta stay; the test sorts by name
				// because it does not check the list order.
				Assert.Equal(new[] { alpha, beta }, app.Results().OrderBy(i => i.ToString()).ToArray());
				Assert.Equal(2, app.Run(() => app.Logic.ListUI.SelectedItems.Count()));

				// Reload drops the filter and reads the folder again.
				var added = Touch(dir, "added.txt", 2023);
				Assert.True(app.Press(Key.F5));
				app.WaitForResults();
				// Four results: the three earlier files plus added.txt, with the group filter
				// gone.
				Assert.Equal(4, app.Results().Length);
				Assert.Contains(added, app.Results());
				Assert.Empty(app.Errors);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void OnlyFullMatchAndForceDeepFindChangeWhatTheKeywordFinds()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var app = new App();
				Directory.CreateDirectory(Path.Combine(dir, "sub"));
				var note = Touch(dir, "note", 2020);
				var notebook = Touch(dir, "notebook.txt", 2020);
				var deep = Touch(Path.Combine(dir, "sub"), "notes.txt", 2020);
				// The target is set directly to the folder's node, with no keyword typed yet.
				app.Run(() => app.Logic.Target = app.Root.Resolver.GetNodeById(LocalFileRoot.FromFilePath(dir)));
				app.Type("note");
				// The sub-folder is not searched while the folder itself has matches.
				Assert.Equal(new[] { note, notebook }, app.Results().OrderBy(i => i.ToString()).ToArray());

				// Ctrl+Shift+W keeps only results whose whole name equals the keyword, so
				// notebook.txt drops out.
				Assert.True(app.Press(Key.W, ModifierKeys.Control | ModifierKeys.Shift));
				app.WaitForResults();
				Assert.Equal(new[] { note }, app.Results());

				// Reload drops the temporary finder; the forced deep find goes on into the sub-folder.
				Assert.True(app.Press(Key.F5));
				Assert.True(app.Press(Key.W, ModifierKeys.Control));
				app.WaitForResults();
				Assert.Contains(deep, app.Results());
				// Three results: note, notebook.txt and the notes.txt found inside sub.
				Assert.Equal(3, app.Results().Length);
				Assert.Empty(app.Errors);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void UpToParentFocusesTheFolderLeftAndTabsStayWithinTheMaxCount()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var app = new App();
				var sub = Path.Combine(dir, "sub");
				Directory.CreateDirectory(sub);
				Touch(dir, "a.txt", 2020);
				Touch(dir, "b.txt", 2020);
				// The starting folder sub is empty, so its list has no items.
				app.Run(() => app.Logic.Target = app.Root.Resolver.GetNodeById(LocalFileRoot.FromFilePath(sub)));
				app.WaitForResults();

				// Shift+Back in the keyword box.
				app.Run(() => app.Logic.DoUpToParent());
				app.WaitForResults();
				Assert.Equal(LocalFileRoot.FromFilePath(dir), app.Run(() => app.Logic.Target.Id));
				// The folder just left, sub, is focused in the parent's list.
				Assert.Equal(LocalFileRoot.FromFilePath(sub), app.Run(() => app.Logic.ListUI.FocusedItem.Value.Node.Id));

				// With room for two tabs the oldest goes; running a command lifts its tab to the top.
				app.Run(() => app.Logic.UITabs.MaxTabCount = 2);
				var first = app.Run(() => app.Logic.UITabs.ActiveTab);
				app.Run(() => app.Logic.UITabs.ActivateNewTab());
				// ActivateNewTab returns the tab it opens. New tabs come first, so the order is
				// third, second, first, and with room for two tabs first is dropped.
				var third = app.Run(() => app.Logic.UITabs.ActivateNewTab());
				Assert.Equal(2, app.Run(() => app.Logic.UITabs.Tabs.Count));
				Assert.DoesNotContain(first, app.Run(() => app.Logic.UITabs.Tabs.ToArray()));
				// Moving from index 0 to index 1 activates the second tab.
				app.Run(() => app.Logic.UITabs.ActivateNextTab());
				Assert.Equal(1, app.Run(() => app.Logic.UITabs.ActiveTabIndex));
				Assert.True(app.Press(Key.F5));
				Assert.Equal(0, app.Run(() => app.Logic.UITabs.ActiveTabIndex));
				// Reload runs a command, which lifts the second tab to index 0 and pushes third to
				// index 1.
				Assert.Same(third, app.Run(() => app.Logic.UITabs.Tabs[1]));
				Assert.Empty(app.Errors);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FindSuspendedBeforeItStartsRunsWhenTheUpdateEnds()
		{
			var app = new App();
			var ping = app.Run(() => app.CmdDB.Root.CreateSubNode("Ping", App.PingId));
			var update = app.Run(() =>
			{
				// The keyword is set in the same main-thread work item as BeginUpdate, so no find
				// can start between the two calls.
				app.Logic.SetKeyword("pin", new Caret(3));
				return app.Logic.CmdLinePart.BeginUpdate(false);
			});
			// Ending the update is what lets the held find start; WaitForResults then sees it
			// finish.
			app.Run(() => update.EndUpdate(false));
			app.WaitForResults();
			Assert.Equal(new[] { ping.Id }, app.Results());
		}

		[Fact]
		public void TabsLeftByTheLogicNoLongerReachIt()
		{
			var app = new App();
			var tabs = app.Run(() => app.Logic.UITabs);
			int changes = 0;
			app.Run(() =>
			{
				// Detaching the tabs must also stop the logic from hearing keyword changes made on
				// a tab it no longer holds.
				app.Logic.UITabs = null;
				app.Logic.KeywordChanged += (sender, e) => changes++;
				tabs.ActiveTab.SetKeyword("pin", new Caret(3));
			});
			Assert.Equal(0, changes);
		}

		/// <summary>
		/// Writes the file's own name as its content, sets its UTC last-write time to 1 January of
		/// the given year, and returns the file's node id.
		/// </summary>
		static NodeId Touch(string dir, string name, int year)
		{
			var path = Path.Combine(dir, name);
			File.WriteAllText(path, name);
			File.SetLastWriteTimeUtc(path, new DateTime(year, 1, 1));
			return LocalFileRoot.FromFilePath(path);
		}

		#endregion

		/// <summary>
		/// The program the logic runs in: the object Program puts under the application node
		/// (the logic as its CmdLine sub node, so the CmdId_ commands resolve, and one harmless
		/// built-in method), the command database, histories, recents and key commands.
		/// </summary>
		internal class App
		{
			/// <summary>
			/// The id sits under the application node with the same name as the Ping method, so a
			/// command linking to it runs Ping, as the Enter test's ping count shows.
			/// </summary>
			public static readonly NodeId PingId = ApplicationNode.RootNodeId.CreateSubId("Ping");

			public readonly RootNsLookup Root;
			public CmdDB CmdDB;
			public KeyHistories Histories;
			public RecentsNs Recents;
			public readonly KeyCommandsDB Keys = new KeyCommandsDB();
			public readonly List<string> Errors = new List<string>();
			public CmdLineUILogic Logic;
			public int Pings;
			public string PingFailure;
			/// <summary>
			/// The thread that owns the resolver's background worker; every Run and Press is queued
			/// to it.
			/// </summary>
			readonly IMainThread main;

			public App()
			{
				Root = TestApp.CreateRoot();
				// This is read before the first Run, because Run needs the thread.
				main = Root.Resolver.BG.Owner;
				// All setup runs on the main thread, so the namespaces, the logic and the tabs are
				// created where they are later used.
				Run(() =>
				{
					var resolver = Root.Resolver;
					var config = new CmdLineLogicConfig();
					// Registers this object as the application node, which exposes Node_CmdLine
					// and Ping to the resolver.
					Root.AddNamespace(new ApplicationNode(this));
					Recents = new RecentsNs(resolver, new RecentsXml());
					Histories = new KeyHistories(new KeyHistoriesXml());
					CmdDB = new CmdDB(new CmdDBXml());
					Root.AddNamespace(CmdDB);
					Root.AddNamespace(Recents);
					var finder = new FinderRef();
					Logic = new CmdLineUILogic(resolver, Keys)
					{
						UITabs = new BindOpCmdLineTabs(resolver, finder, resolver.GetNodeById(config.DefaultTargetID.ToNodeId()))
					};
					// Opens the first tab at the config's default target. The EnterFolder test
					// asserts that this target is the command database root.
					Logic.UITabs.ActivateNewTab();
					Logic.CmdRecorder = new CmdRecorders(Histories, Recents);
					Logic.UITabs.CmdLineConfig = config.CmdLine;
					Logic.UITabs.MaxTabCount = config.MaxTabCount;
					Logic.Timeout = config.SelectedCompletedTimeout;
					// The finder is filled in after the tabs take the shared FinderRef. The key
					// history finder is placed first, and the first test relies on the history hit
					// leading the list.
					finder.Source = ConcatFinder.Concat
						(
							new KeyHistoryFinder(resolver, Histories),
							new FullNameParserFinder(resolver, new FullNameParserModules()),
							new CompoundMainFinder(resolver, new MainFinderConfig()).TargetFinder
						);
					// Errors are collected as messages so that tests can count them without
					// failing on an exception.
					Logic.Error += (sender, e) => Errors.Add(e.Message);
					// The entries of the system key table (KeyCommandXml.System) that navigate.
					Bind(Key.Left, ModifierKeys.Alt, BindOpCmdLineTabsLogic.CmdId_MoveBack, ArgumentsModes.Nothing);
					Bind(Key.Right, ModifierKeys.Alt, BindOpCmdLineTabsLogic.CmdId_MoveForward, ArgumentsModes.Nothing);
					Bind(Key.Down, ModifierKeys.Alt, BindOpCmdLineTabsLogic.CmdId_Enter, ArgumentsModes.Selection);
					Bind(Key.T, ModifierKeys.Control, BindOpCmdLineTabsLogic.CmdId_SortByNew, ArgumentsModes.Nothing);
					Bind(Key.T, ModifierKeys.Control | ModifierKeys.Shift, BindOpCmdLineTabsLogic.CmdId_SortByOld, ArgumentsModes.Nothing);
					Bind(Key.G, ModifierKeys.Control, BindOpCmdLineTabsLogic.CmdId_SelectGroup, ArgumentsModes.Selection);
					Bind(Key.W, ModifierKeys.Control, BindOpCmdLineTabsLogic.CmdId_ForceDeepFind, ArgumentsModes.Nothing);
					Bind(Key.W, ModifierKeys.Control | ModifierKeys.Shift, BindOpCmdLineTabsLogic.CmdId_OnlyFullMatch, ArgumentsModes.Nothing);
					Bind(Key.F5, ModifierKeys.None, BindOpCmdLineTabsLogic.CmdId_Reload, ArgumentsModes.Nothing);
					// Returns zero only because the generic Run needs a value.
					return 0;
				});
			}

			void Bind(Key key, ModifierKeys modifiers, NodeId verb, ArgumentsModes mode)
			{
				Keys.Add(new KeyTrigger(new KeySet(key, modifiers), false), new KeyExecute(verb, mode, CmdRecordModes.Dont));
			}

			[NodeProperty("CmdLine", IsSubNode = true)]
			protected CmdLineUILogic Node_CmdLine
			{
				get { return Logic; }
			}

			[NodeMethod(NodeMethodModes.Auto, "Ping")]
			public void Ping()
			{
				// Throwing before the increment leaves Pings unchanged on failure; the message is
				// what Errors later holds.
				if (PingFailure != null) throw new InvalidOperationException(PingFailure);
				Pings++;
			}

			/// <summary>Runs on the main thread, as the window's handlers run.</summary>
			public T Run<T>(Func<T> func)
			{
				return On(main, func);
			}

			/// <summary>Runs func on thread and waits for its result.</summary>
			public static T On<T>(IMainThread thread, Func<T> func)
			{
				// The result and any exception are captured by the queued closure and handed back
				// to the calling thread.
				var result = default(T);
				Exception error = null;
				using (var done = new ManualResetEventSlim())
				{
					thread.QueueWork(() =>
					{
						try
						{
							result = func();
						}
						catch (Exception ex)
						{
							error = ex;
						}
						finally
						{
							// Set runs in finally so the waiter wakes whether func returns or
							// throws.
							done.Set();
						}
					});
					// If the work has not finished after 20 seconds, a TimeoutException is thrown.
					if (!done.Wait(TimeSpan.FromSeconds(20))) throw new TimeoutException();
				}
				// Rethrows the main-thread exception on the caller with its original stack, so
				// test failures show where the error arose.
				if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
				return result;
			}

			public void Run(Action action)
			{
				Run(() =>
				{
					action();
					return 0;
				});
			}

			/// <summary>The text box hands each edit on with the caret at its end.</summary>
			public void Type(string keyword)
			{
				Run(() => Logic.SetKeyword(keyword, new Caret(keyword.Length), true));
				// Typing starts a find, so Type returns only after it ends.
				WaitForResults();
			}

			public bool Press(Key key, ModifierKeys modifiers = ModifierKeys.None)
			{
				return Run(() => Logic.OnKeyDown(new KeySet(key, modifiers)));
			}

			/// <summary>Waits until the active part's find has ended, as the list fills.</summary>
			public void WaitForResults()
			{
				// Each poll is a separate main-thread call, with a 10 ms sleep between polls, so
				// the main thread can process find results between checks; the wait gives up after
				// 20 seconds.
				var limit = DateTime.UtcNow.AddSeconds(20);
				while (Run(() => Logic.Running))
				{
					if (DateTime.UtcNow > limit) throw new TimeoutException();
					Thread.Sleep(10);
				}
			}

			public NodeId[] Results()
			{
				// The node ids of the list items, in the order the list shows them.
				return Run(() => Logic.ListUI.Items.Select(i => i.Value.Node.Id).ToArray());
			}
		}
	}
}
