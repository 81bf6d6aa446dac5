/*
 * Checks the key history store. A command picked with a keyword in a folder that has IsUseHistory
 * set is remembered, found again newest first by KeyHistoryFinder, kept through an XML save and
 * load, and dropped by Unrecord. The constructor builds a fresh T1Hist folder holding Notepad and
 * Notes for each test. Histories are recorded either through CmdRecorders or directly as an
 * ICmdRecorder.
 */
using System;
using System.IO;
using System.Linq;
using FrozenLib.IO;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class O2LibKeyHistoryTests
	{
		readonly NodeResolver resolver;
		readonly StaticNode folder;
		readonly StaticNode notepad;
		readonly StaticNode notes;

		public O2LibKeyHistoryTests()
		{
			var root = TestApp.CreateRoot();
			resolver = root.Resolver;
			// A namespace folder whose keys are remembered, holding two commands.
			folder = new StaticNode(NodeId.Root, null, "T1Hist");
			folder.SetFolderLevel(FolderLevels.Normal);
			// Histories are kept only under a folder with this flag; notepad lacks it, which the
			// last assertion of the second test relies on.
			folder.SetProperty(NodeProperties.IsUseHistory, true);
			notepad = new StaticNode(folder.Id, null, "Notepad");
			notes = new StaticNode(folder.Id, null, "Notes");
			folder.SetFolder(new NodeFolder(new INode[] { notepad, notes }));
			root.AddNamespace(folder.Name, folder);
		}

		[Fact]
		public void RecordedKeyIsFoundNewestFirstAndSurvivesHistoriesFile()
		{
			var histories = new KeyHistories(new KeyHistoriesXml());
			var modified = 0;
			// Each Record call here raises Modified once, which gives the count of 2.
			histories.Modified += delegate { modified++; };
			ICmdRecorder recorder = new CmdRecorders(histories);
			recorder.Record(folder, "no", new[] { new FinderResult(null, notes) });
			// Notepad is recorded last, so it is expected first.
			recorder.Record(folder, "no", new[] { new FinderResult(null, notepad) });

			Assert.Equal(2, modified);
			Assert.Equal(new[] { notepad.Id, notes.Id }, Find(histories, "no"));
			// A lookup with the longer keyword "not" does not return entries recorded under "no".
			Assert.Empty(Find(histories, "not"));

			var dir = TestApp.CreateTempFolder();
			try
			{
				var path = LocalPath.Parse(Path.Combine(dir, "histories.xml"));
				IOUtility.SaveTo(histories.ToXml(), path);
				var loaded = new KeyHistories(IOUtility.LoadFrom<KeyHistoriesXml>(path));
				Assert.Equal(new[] { notepad.Id, notes.Id }, Find(loaded, "no"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void RecordRulesKeepOnePickPerNodeAndUnrecordRemovesIt()
		{
			var histories = new KeyHistories(new KeyHistoriesXml());
			ICmdRecorder recorder = histories;
			recorder.Record(folder, "no", new[] { new FinderResult(null, notepad) });
			recorder.Record(folder, "no", new[] { new FinderResult(null, notes) });
			// Recording notepad again leaves a single entry for it, now ahead of notes.
			recorder.Record(folder, "no", new[] { new FinderResult(null, notepad) });
			// Ambiguous picks and picks not from the context are not remembered.
			recorder.Record(folder, "n", new[] { new FinderResult(null, notepad), new FinderResult(null, notes) });
			recorder.Record(folder, "x", new[] { new FinderResult(null, notes, null, false) });
			Assert.Equal(new[] { notepad.Id, notes.Id }, Find(histories, "no"));
			// "n" had two picks and "x" had a pick outside the context, so both keys come back
			// empty.
			Assert.Empty(Find(histories, "n"));
			Assert.Empty(Find(histories, "x"));

			// Unrecord is handed a fresh result, as the command line builds one.
			recorder.Unrecord(folder, "no", new[] { new FinderResult(null, notepad) });
			// Only notepad is removed; notes stays under the same key.
			Assert.Equal(new[] { notes.Id }, Find(histories, "no"));

			// A node that is gone comes back as a missing-history item.
			recorder.Record(folder, "gone", new[] { new FinderResult(null, new StaticNode(folder.Id, null, "Gone")) });
			// Gone was never put in T1Hist's folder, yet the finder yields an item for it that
			// keeps its name.
			var missing = new KeyHistoryFinder(resolver, histories).Find(folder, DateTime.MinValue, "gone").SelectMany(i => i).Single();
			Assert.IsType<MissingHistoryNode>(missing.Node);
			Assert.Equal("Gone", missing.Node.Name);

			// A folder that does not use histories records nothing.
			Assert.Null(histories.GetHistory(notepad, true));
		}

		/// <summary>
		/// Runs a fresh KeyHistoryFinder over the given store in T1Hist and returns the found node
		/// ids in order; the Array result lets Assert.Equal compare it with a NodeId array and
		/// Assert.Empty check for no hits.
		/// </summary>
		Array Find(KeyHistories histories, string keyword)
		{
			return new KeyHistoryFinder(resolver, histories).Find(folder, DateTime.MinValue, keyword)
				.SelectMany(i => i).Select(i => i.Node.Id).ToArray();
		}
	}
}
