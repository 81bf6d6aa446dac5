using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using O2Handler.CommandDatabase;
using O2Handler.Components;
using O2Handler.Components.KeyCommands;
using O2Lib;
using O2Lib.Components;
using O2Lib.UI;
using Xunit;

namespace O2.Tests
{
	public class HandlerKeyCommandTests
	{
		/// <summary>
		/// KeyCommandXml cannot be loaded under Mono: its static System table reads ids from Program
		/// and CmdDBLogic, whose fields are WPF types. The two tables are therefore filled with Add,
		/// as Program adds the activate key, with the verbs the system table gives Ctrl+N and Ctrl+D.
		/// </summary>
		[Fact]
		public void UserKeyCommandIsFoundBeforeTheSystemOneOnTheSameKey()
		{
			var root = TestApp.CreateRoot();
			var cmdDB = new CmdDB(new CmdDBXml());
			root.AddNamespace(cmdDB);

			var ctrlN = new KeyTrigger(new KeySet(Key.N, ModifierKeys.Control), false);
			var ctrlD = new KeyTrigger(new KeySet(Key.D, ModifierKeys.Control), false);
			var user = new KeyCommandsDB();
			user.Add(ctrlN, new KeyExecute(NodeMethods.CreateSubFolder.MethodNsNodeId, ArgumentsModes.InputText, CmdRecordModes.Default));
			var system = new KeyCommandsDB();
			system.Add(ctrlN, new KeyExecute(NodeMethods.CreateSubNode.MethodNsNodeId, ArgumentsModes.InputText, CmdRecordModes.Dont));
			system.Add(ctrlD, new KeyExecute(NodeMethods.CreateSubFolder.MethodNsNodeId, ArgumentsModes.InputText, CmdRecordModes.Dont));
			var layered = new LayeredKeyCommands();
			layered.Items.Add(user);
			layered.Items.Add(system);

			var errors = new List<string>();
			var logic = new CmdLineUILogic(root.Resolver, layered)
			{
				UITabs = new BindOpCmdLineTabs(root.Resolver, new FinderRef(), cmdDB.Root)
			};
			logic.UITabs.ActivateNewTab();
			logic.Error += (sender, e) => errors.Add(e.Message);

			// The user's Ctrl+N creates a folder; the system's (CreateSubNode) has no method on a
			// command folder and would only report an error.
			logic.SetKeyword("Tools", new Caret(0));
			Assert.True(logic.OnKeyDown(ctrlN.Key));
			// A key the user did not bind falls through to the system table.
			logic.SetKeyword("Games", new Caret(0));
			Assert.True(logic.OnKeyDown(ctrlD.Key));

			Assert.Empty(errors);
			Assert.Equal(new[] { "Games", "Tools" }, cmdDB.Root.Folders.Select(f => f.Name).OrderBy(n => n).ToArray());
		}
	}
}
