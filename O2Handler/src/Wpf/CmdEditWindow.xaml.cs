/*
 * Edit dialog for one command: Init must be called after construction with the logic and the
 * command, copies the command's fields into the controls and shows the window, and the OK handler
 * writes the controls back into the same command object before closing. Commands that are CmdNode
 * also edit their link target, link level and key bindings; for any other command those controls
 * and the key tab are hidden. Cancel closes without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrozenLib.Wpf;
using O2Lib;
using O2Lib.UI;
using O2Handler.Wpf.Common;
using O2Handler.CommandDatabase;

namespace O2Handler.Wpf
{
	public partial class CmdEditWindow : Window
	{
		Components.CmdDBLogic logic;
		CmdBase cmd;

		public CmdEditWindow()
		{
			InitializeComponent();
			ComboBoxHelper<ComboBoxHelper_FolderLevels, FolderLevels>.Apply(comboBox_FolderLevel);
			ComboBoxHelper<ComboBoxHelper_CmdLinkLevels, LinkLevels>.Apply(comboBox_LinkLevel);
			LabelUtility.ApplyTarget(this);
			O2ControlUtility.SetInitalImeState(this, InputMethodState.Off);
			new ImeDisplayHelper(this);
			new WindowIntoScreenHelper(this);
		}

		public void Init(Components.CmdDBLogic logic, CmdBase cmd)
		{
			if (logic == null)
				throw new ArgumentNullException("logic");
			if (cmd == null)
				throw new ArgumentNullException("cmd");
			this.logic = logic;
			this.cmd = cmd;

			tabControl.AttachTabMoveKeyEvent();
			NodeIdView.NodeIdViewFactory = logic.NodeIdViewFactory;

			textBox_Name.Text = cmd.Name;
			textBox_Name.Focus();
			comboBox_FolderLevel.SelectedValue = cmd.FolderLevel;
			// int.MaxValue stands for unlimited search depth and is shown as an empty box.
			if (cmd.SearchDepth == int.MaxValue)
				textBox_SearchDepth.Text = string.Empty;
			else
				textBox_SearchDepth.Text = cmd.SearchDepth.ToString();

			var nodeCmd = cmd as CmdNode;
			if (nodeCmd != null)
			{
				comboBox_LinkLevel.SelectedValue = nodeCmd.LinkLevel;
				NodeIdView.NodeId = nodeCmd.LinkTarget;
				keyCommandView.Items = logic.KeyCommands.GetCommandsByVerb(nodeCmd.Id);
			}
			else
			{
				comboBox_LinkLevel.Visibility = System.Windows.Visibility.Collapsed;
				label_LinkLevel.Visibility = System.Windows.Visibility.Collapsed;
				tabItem_Key.Visibility = System.Windows.Visibility.Collapsed;
			}
			cmdDescription.Text = cmd.Description;

			this.Show();
		}

		private void button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void button_OK_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateBindingSource();

			cmd.Name = textBox_Name.Text;
			cmd.FolderLevel = (FolderLevels)comboBox_FolderLevel.SelectedValue;
			// Depth is reset to unlimited first, so an empty box or text that int.Parse rejects
			// (e.g. "abc", or a number too large for int) leaves it at int.MaxValue.
			cmd.SearchDepth = int.MaxValue;
			cmd.Description = cmdDescription.Text;
			if (textBox_SearchDepth.Text != string.Empty)
			{
				try
				{
					cmd.SearchDepth = int.Parse(textBox_SearchDepth.Text);
				}
				catch
				{
				}
			}
			var nodeCmd = cmd as CmdNode;
			if (nodeCmd != null)
			{
				nodeCmd.LinkTarget = NodeIdView.NodeId;
				nodeCmd.LinkLevel = (LinkLevels)comboBox_LinkLevel.SelectedValue;
				// Key bindings are replaced under the command's Id, the same key used to load them
				// in Init.
				logic.KeyCommands.Update(nodeCmd.Id, keyCommandView.Items);
			}
			Close();
		}
	}
}
