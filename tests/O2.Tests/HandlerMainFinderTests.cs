using System;
using System.Linq;
using O2Handler.CommandDatabase;
using O2Handler.Components;
using O2Handler.Configs;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class HandlerMainFinderTests
	{
		[Fact]
		public void FinderBuiltAsApplyConfigListsHistoryThenFullNameThenMainFinderResults()
		{
			var root = TestApp.CreateRoot();
			var cmdDB = new CmdDB(new CmdDBXml());
			root.AddNamespace(cmdDB);
			var resolver = root.Resolver;

			// The tabs start at the configured default target, the database root.
			var db = resolver.GetNodeById(new CmdLineLogicConfig().DefaultTargetID.ToNodeId()) as CmdFolder;
			Assert.Same(cmdDB.Root, db);
			var paint = db.CreateSubNode("Paint", UriNs.UriToNodeId("http://example.com/paint"));
			var myNotes = db.CreateSubNode("My Notes", UriNs.UriToNodeId("http://example.com/notes"));
			var notepad = db.CreateSubNode("Notepad", UriNs.UriToNodeId("http://example.com/notepad"));
			var notebook = db.CreateSubFolder("Tools").CreateSubNode("Notebook", UriNs.UriToNodeId("http://example.com/book"));

			// "note" once ran Paint from the database root.
			var histories = new KeyHistories(new KeyHistoriesXml());
			((ICmdRecorder)histories).Record(db, "note", new[] { new FinderResult(null, paint) });

			var finder = ConcatFinder.Concat
				(
					new KeyHistoryFinder(resolver, histories),
					new FullNameParserFinder(resolver, new FullNameParserModules()),
					new CompoundMainFinder(resolver, new MainFinderConfig()).TargetFinder
				);
			// The list keeps the first result of each node, as FinderClient does (reading
			// matching may list a node a second time).
			Func<string, NodeId[]> find = keyword => finder.Find(db, DateTime.UtcNow, keyword)
				.SelectMany(batch => batch).Select(result => result.Node.Id).Distinct().ToArray();

			// History first, then the root's matches by priority (word start and first
			// character); the sub-folder is not searched when the root has a match.
			Assert.Equal(new[] { paint.Id, notepad.Id, myNotes.Id }, find("note"));
			// With no match in the root, its sub-folders are searched.
			Assert.Equal(new[] { notebook.Id }, find("book"));
			// A full name is parsed into its node.
			Assert.Equal(new[] { UriNs.UriToNodeId("http://example.org/") }, find("http://example.org/"));
		}
	}
}
