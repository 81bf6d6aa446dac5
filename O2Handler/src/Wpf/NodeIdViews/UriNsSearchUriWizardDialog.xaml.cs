/*
 * Builds a command URI from a home URI, a result URI and keywords, and rebuilds it whenever any of
 * the three text boxes changes. Both URI boxes start with the given URI. OK is enabled only while
 * the built URI is non-empty. OK sets IsOK before closing, so the caller reads IsOK and CmdUri
 * after the dialog closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using FrozenLib.Wpf;
using FrozenLib.IO;
using FrozenLib.Collections;
using O2Handler.Components;

namespace O2Handler.Wpf.NodeIdViews
{
	public partial class UriNsSearchUriWizardDialog : Window
	{
		private bool isOK = false;

		public UriNsSearchUriWizardDialog(string uri)
		{
			InitializeComponent();
			LabelUtility.ApplyTarget(this);
			new WindowIntoScreenHelper(this);
			new ImeDisplayHelper(this);

			homeUri_Text.Text = uri;
			resultUri_Text.Text = uri;

			homeUri_Text.TextChanged += OnCmdUriSourceChanged;
			resultUri_Text.TextChanged += OnCmdUriSourceChanged;
			keywords_Text.TextChanged += OnCmdUriSourceChanged;

			homeUri_Text.Focus();
			// One call here computes the URI and OK state from the initial text, because no change
			// event has fired yet.
			OnCmdUriSourceChanged();
		}

		private string cmdUri = string.Empty;

		public string CmdUri
		{
			get { return cmdUri; }
		}

		public bool IsOK
		{
			get { return isOK; }
		}

		/**<summary>
		/// cmdUri の内容を生成して cmdUri_Text に反映する。
		/// </summary>
		*/
		private void OnCmdUriSourceChanged()
		{
			// コマンド URI の生成
			cmdUri = GetCommandUri();
			cmdUri_Text.Text = cmdUri;
			ok_Button.IsEnabled = (cmdUri.Length > 0);
		}

	  private void OnCmdUriSourceChanged(object sender, EventArgs e)
	  {
		OnCmdUriSourceChanged();
	  }

		private static readonly Encoding[] encodings;

		static UriNsSearchUriWizardDialog()
		{
			var encodingNames = new[] { "UTF-8", "UTF-16", "EUC-JP", "SHIFT_JIS", "ISO-2022-JP" };
			encodings = encodingNames.IgnoreErrorsSelect(i => Encoding.GetEncoding(i)).ToArray();
		}

		private string GetCommandUri()
		{
			// A null from the builder becomes an empty string, so the Length check that enables OK
			// never sees null.
			return UriCommandBuilder.Default.Build(
				homeUri_Text.Text, resultUri_Text.Text, keywords_Text.Text)
				?? string.Empty;
		}

		private void ok_Button_Click(object sender, RoutedEventArgs e)
		{
			isOK = true;
			CloseByUser();
		}

		private void cancel_Button_Click(object sender, RoutedEventArgs e)
		{
			CloseByUser();
		}

		private void CloseByUser()
		{
			Close();

			// This assumes the dialog was shown with an Owner set, since the owner is activated
			// after closing.
			Owner.Activate();
		}
	}
}
