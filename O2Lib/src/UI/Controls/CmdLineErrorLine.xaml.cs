/*
 * Code-behind for a XAML user control that shows one message line; Message reads and writes the
 * text of textBlock_Message.
 */
using System.Windows;
using System.Windows.Controls;

namespace O2Lib.UI.Controls {
	/// <summary>
	/// Interaction logic for CmdLineErrorLine.xaml
	/// </summary>
	public partial class CmdLineErrorLine : UserControl {
		public CmdLineErrorLine() {
			this.InitializeComponent();
		}
		public string Message { get { return textBlock_Message.Text; } set { textBlock_Message.Text = value; } }
	}
}
