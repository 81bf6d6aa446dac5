using System.Windows;
using System.Windows.Controls;
using FrozenLib;
using FrozenLib.IO;
using FrozenLib.Wpf;
using O2Handler.Wpf.Common;
using O2Lib;

namespace O2Handler.Wpf
{
	public partial class CmdListTreeViewItem : UserControl
	{
		/// <summary>
		/// The node is held by the icon control, and Node reads it back from there rather than
		/// keeping a second copy.
		/// </summary>
		public CmdListTreeViewItem(INode node, string text)
		{
			InitializeComponent();
			nodeIcon.Node = node;
			nodeText.Text = text;
			// With no text given, a command folder shows its name and follows renames.
			var cmd = node as O2Handler.CommandDatabase.CmdBase;
			if (text == null && cmd != null)
			{
				nodeText.Text = cmd.Name;
				cmd.NameChanged += (sender, e) => nodeText.Text = cmd.Name;
			}
		}

		public INode Node { get { return nodeIcon.Node; } }
	}
}
