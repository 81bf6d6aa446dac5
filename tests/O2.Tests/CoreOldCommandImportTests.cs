/*
 * Imports commands from the old XML format into a command database folder, checking names,
 * descriptions, the arguments given to each file and that braces in the path stay literal.
 */
using System.IO;
using System.Linq;
using O2Handler.CommandDatabase;
using O2Handler.Components.OldVersion_02;
using O2Handler.LocalFileSystem;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class CoreOldCommandImportTests
	{
		[Fact]
		public void OldXmlCommandsBecomeCommandsRunningTheirFileWithArgumentsAndAnInputSlot()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				// The braces in the file name test that the path is not read as bindable.
				var exe = Path.Combine(dir, "ed{x}.exe");
				var oldFile = Path.Combine(dir, "old.xml");
				File.WriteAllText(oldFile,
					"<O2Handler><Command>" +
					"<Item keyword=\"ed\" path=\"" + exe + "\" args=\"-n\" comment=\"editor\"/>" +
					"<Item keyword=\"plain\" path=\"" + exe + "\" args=\"\" comment=\"\"/>" +
					"</Command></O2Handler>");
				var root = TestApp.CreateRoot();
				var db = new CmdDB(new CmdDBXml());
				root.AddNamespace(db);

				// As the command list window's import does it, into the selected folder.
				var folder = db.Root.CreateSubFolder("Imported");
				foreach (var command in Command.Load(oldFile))
				{
					CmdNode created = folder.CreateSubNode(command.Keyword, command.ToLinkTarget());
					created.Description = command.Comment;
				}

				// Ordered by NO, which follows creation order, to match the order of the XML
				// items.
				var cmds = folder.Items.Cast<CmdNode>().OrderBy(i => i.NO).ToArray();
				Assert.Equal(new[] { "ed", "plain" }, cmds.Select(i => i.Name));
				Assert.Equal("editor", cmds[0].Description);

				var info = LocalFileExecuteInfo.FromNodeId(cmds[0].LinkTarget);
				// "-n" becomes "-n {1?}" and empty arguments become "{1?}", so each imported
				// command gets an optional input slot appended.
				Assert.Equal("-n {1?}", info.Arguments);
				Assert.Equal("{1?}", LocalFileExecuteInfo.FromNodeId(cmds[1].LinkTarget).Arguments);

				// The braces of the path are literal: the target runs the file itself.
				var target = root.Resolver.GetNodeById(cmds[0].LinkTarget);
				Assert.Equal(exe, (string)NodeProperties.FilePath.GetValue(target));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
