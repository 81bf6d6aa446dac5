/*
 * Dialog that asks for a name and, on OK, creates a subfolder with that name under the given
 * command folder before closing; Cancel closes without changes. The name box is focused and its
 * text selected on open.
 */
using O2Handler.CommandDatabase;
using System;
using System.Windows;

namespace O2Handler.Wpf
{
	public partial class CmdFolderAddWindow : Window
	{
		public CmdFolderAddWindow( CmdFolder target )
		{
			if( target == null ) { throw new ArgumentNullException("target"); }

			InitializeComponent();
			this.target = target;

			this.textBox_Name.Focus();
			this.textBox_Name.SelectAll();
		}

		private void button_OK_Click( object sender, RoutedEventArgs e)
		{
			this.target.CreateSubFolder( this.textBox_Name.Text );

			Close();
		}
		private void button_Cancel_Click( object sender, RoutedEventArgs e)
		{
			Close();
		}

		private readonly CmdFolder target;
	}
}
