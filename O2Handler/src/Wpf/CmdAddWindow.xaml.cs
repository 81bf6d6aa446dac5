using System;
using System.Windows;
using System.Windows.Controls;
using FrozenLib.Wpf;
using O2Lib;
using O2Handler.CommandDatabase;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf
{
	/// <summary>
	/// Lets the user pick one of the offered templates, edit it and add it as a new command under
	/// the target folder. Nothing is created until OK.
	/// </summary>
	public partial class CmdAddWindow : Window
	{
		private readonly CmdFolder target;

		public CmdAddWindow(Components.CmdDBLogic logic, CmdInfoPicking picking, CmdFolder target)
		{
			if (logic == null)
				throw new ArgumentNullException("logic");
			if (picking == null || !picking.IsValid())
				throw new ArgumentException("picking");
			if (target == null)
				throw new ArgumentNullException("target");
			this.target = target;

			InitializeComponent();
			ComboBoxHelper<ComboBoxHelper_CmdLinkLevels, LinkLevels>.Apply(comboBox_LinkLevel);
			LabelUtility.ApplyTarget(this);
			new ImeDisplayHelper(this);
			new WindowIntoScreenHelper(this);
			nodeIdView.NodeIdViewFactory = logic.NodeIdViewFactory;

			// A single template needs no choice.
			if (picking.Items.Length == 1)
			{
				label_Pick.Visibility = Visibility.Collapsed;
				comboBox_Pick.Visibility = Visibility.Collapsed;
			}
			// SourceName is a field, which WPF binding cannot read, so each template is listed as an
			// item showing its name and carrying the template.
			foreach (var pick in picking.Items)
				comboBox_Pick.Items.Add(new ComboBoxItem { Content = pick.SourceName, Tag = pick });
			comboBox_Pick.SelectedIndex = 0;

			this.Show();
			textBox_Name.Focus();
			textBox_Name.SelectAll();
		}

		private void comboBox_Pick_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var item = comboBox_Pick.SelectedItem as ComboBoxItem;
			if (item == null)
				return;
			var pick = (CmdInfoPick)item.Tag;
			textBox_Name.Text = pick.Name;
			comboBox_LinkLevel.SelectedValue = pick.LinkLevel;
			nodeIdView.NodeId = pick.LinkTarget;
			cmdDescription.Text = pick.Description;
		}

		private void button_OK_Click(object sender, RoutedEventArgs e)
		{
			var cmd = target.CreateSubNode(textBox_Name.Text, nodeIdView.NodeId);
			cmd.LinkLevel = (LinkLevels)comboBox_LinkLevel.SelectedValue;
			cmd.Description = cmdDescription.Text;
			Close();
		}

		private void button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
