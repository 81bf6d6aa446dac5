/*
 * Code-behind of an error window. Message reads and writes the text of the message element, and
 * the OK button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace O2Handler.Wpf
{
	public partial class ErrorDialog : Window
	{
		public ErrorDialog()
		{
			InitializeComponent();
		}

		public string Message
		{
			get { return message.Text; }
			set { message.Text = value; }
		}

		private void button_OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
