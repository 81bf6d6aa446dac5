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
		/// Job 3 with a keyword in parts: each part finds on its own; "a&gt;b" opens b's result
		/// with a's, b searched from the default target; "a&lt;b" opens a's result with b's,
		/// b searched from a's target.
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
			app.Type("old>tra");
			Assert.Equal(new INode[] { notes, db }, targets());
			// The part with the caret lists its results; the other gives its selection on Enter.
			Assert.Equal(new[] { trash.Id }, app.Results());
			Assert.True(app.Press(Key.Return));
			Assert.Same(oldNote, app.CmdDB.Trash.Items.Single());

			app.Run(() => app.Logic.UITabs.ActivateNewTab());
			app.Run(() => app.Logic.Target = notes);
			app.Type("tra<new");
			Assert.Equal(new INode[] { notes, notes }, targets());
			Assert.Equal(new[] { newNote.Id }, app.Results());
			Assert.True(app.Press(Key.Return));
			Assert.Equal(new INode[] { oldNote, newNote }, app.CmdDB.Trash.Items.ToArray());
			Assert.Empty(app.Errors);
		}
	}
}
