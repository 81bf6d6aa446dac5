using System.Linq;
using System.Windows.Input;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;
using App = O2.Tests.CmdLineUILogicTests.App;

namespace O2.Tests
{
	public class JobKeywordPartsTests
	{
		/// <summary>
		/// Job 3 with a keyword in parts: each part finds on its own; "a&gt;b" opens a's result
		/// with b's, b searched from the default target; "a&lt;b" opens b's result with a's,
		/// b searched from a's target; "a&gt;b&lt;c&gt;d" gives the parts in the order a, c, b, d.
		/// </summary>
		[Fact]
		public void PartsAreFoundApartAndEnterOpensOnePartsResultWithTheOther()
		{
			var app = new App();
			var db = app.CmdDB.Root;
			var notes = app.Run(() => db.CreateSubFolder("Notes"));
			// A command that deletes what it is opened with.
			var trash = app.Run(() => notes.CreateSubNode("Trash it", NodeMethods.Delete.MethodNsNodeId));
			var oldNote = app.Run(() => notes.CreateSubNode("Old note", UriNs.UriToNodeId("http://example.com/old")));
			var newNote = app.Run(() => notes.CreateSubNode("New note", UriNs.UriToNodeId("http://example.com/new")));
			INode[] targets() => app.Run(() => app.Logic.OpCmdLine.Parts.Select(i => i.Target).ToArray());

			app.Run(() => app.Logic.Target = notes);
			app.Type("tra>old");
			Assert.Equal(new INode[] { notes, db }, targets());
			// The part with the caret lists its results; the other gives its selection on Enter.
			Assert.Equal(new[] { oldNote.Id }, app.Results());
			Assert.True(app.Press(Key.Return));
			Assert.Same(oldNote, app.CmdDB.Trash.Items.Single());

			app.Run(() => app.Logic.UITabs.ActivateNewTab());
			app.Run(() => app.Logic.Target = notes);
			app.Type("new<tra");
			Assert.Equal(new INode[] { notes, notes }, targets());
			Assert.Equal(new[] { trash.Id }, app.Results());
			Assert.True(app.Press(Key.Return));
			Assert.Equal(new INode[] { oldNote, newNote }, app.CmdDB.Trash.Items.ToArray());

			app.Type("a>b<c>d");
			Assert.Equal(new[] { 0, 2, 1, 3 }, app.Run(() => app.Logic.OpCmdLine.GetRelocatedParts().ToArray()));
			Assert.Empty(app.Errors);
		}

		/// <summary>
		/// Replacing the parts before the caret's part leaves the caret's part active.
		/// </summary>
		[Fact]
		public void ReplacingEarlierPartsKeepsTheCaretsPartActive()
		{
			var app = new App();
			app.Type("a>b>c");
			app.Run(() => app.Logic.SetKeyword("x>c", new Caret(3)));
			Assert.Equal(new[] { "x", "c" }, app.Run(() => app.Logic.OpCmdLine.Parts.Select(i => i.Keyword).ToArray()));
			Assert.Equal(1, app.Run(() => app.Logic.OpCmdLine.ActivePartIndex));
		}
	}
}
