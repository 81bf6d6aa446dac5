using System;
using System.IO;
using System.Linq;
using FrozenLib.IO;
using FrozenLib.Threading;
using O2Handler.CommandDatabase;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class HandlerCmdDBSaveTests
	{
		/// <summary>
		/// A change anywhere in the command database raises the save, which waits for its delay and
		/// is written at once by Flush (as on exit); the written file loads back into the same
		/// database, ids and numbering included.
		/// </summary>
		[Fact]
		public void ChangedCommandDatabaseIsSavedOnFlushAndLoadsBack()
		{
			var folder = TestApp.CreateTempFolder();
			// The save makes the file's missing folder, as on the first run.
			var file = LocalPath.Parse(folder)["O2"]["cmddb.xml"];
			var main = WpfThread.Create();
			try
			{
				var cmdDB = new CmdDB(new CmdDBXml());
				var save = new DelayEventDispatcher(main) { DelayRange = new DelayRange(TimeSpan.FromHours(1)) };
				save.Raised += (sender, e) => IOUtility.SaveTo(cmdDB.ToXml(), file);
				cmdDB.DescendantChanged += (sender, e) => save.Raise();

				var tools = cmdDB.Root.CreateSubFolder("Tools");
				tools.SearchDepth = 2;
				var notepad = tools.CreateSubNode("Notepad", UriNs.UriToNodeId("http://example.com/notepad"));
				notepad.LinkLevel = LinkLevels.Heavy;
				var old = cmdDB.Root.CreateSubNode("Old", UriNs.UriToNodeId("http://example.com/old"));
				old.Delete();
				Assert.False(file.IsFile);

				save.Flush();
				var loaded = new CmdDB(IOUtility.LoadFrom<CmdDBXml>(file));

				var loadedTools = loaded.Root.Folders.Single();
				Assert.Equal(tools.Id, loadedTools.Id);
				Assert.Equal(2, loadedTools.SearchDepth);
				var loadedNotepad = (CmdNode)loadedTools.Items.Single();
				Assert.Equal(new object[] { notepad.Id, "Notepad", notepad.LinkTarget, LinkLevels.Heavy },
					new object[] { loadedNotepad.Id, loadedNotepad.Name, loadedNotepad.LinkTarget, loadedNotepad.LinkLevel });
				Assert.Equal(old.Id, loaded.Trash.Items.Single().Id);
				// Numbering goes on after the saved last number.
				Assert.DoesNotContain(loaded.Root.CreateSubFolder("New").Id, new[] { tools.Id, notepad.Id, old.Id });
			}
			finally
			{
				main.Shutdown();
				Directory.Delete(folder, true);
			}
		}
	}
}
