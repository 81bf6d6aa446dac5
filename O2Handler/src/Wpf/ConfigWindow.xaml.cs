/*
 * Settings dialog. It edits a deep copy of the program's config and assigns the copy back only on
 * OK, so Cancel or closing the window discards changes.
 */
using System;
using System.Windows;
using FrozenLib.Wpf;
using O2Handler.Configs;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf
{
	public partial class ConfigWindow : Window
	{
		private readonly Program program;

		// 設定値
		public static readonly   DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(AppConfig), typeof(ConfigWindow));
		public AppConfig Value
		{
			get { return (AppConfig)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		// ctor
		public ConfigWindow(Program program)
		{
			if (program == null) { throw new ArgumentNullException("program"); }
			this.program = program;

			InitializeComponent();
			tabControl.AttachTabMoveKeyEvent();
			this.ApplyTarget();

			ComboBoxHelper<ComboBoxHelper_YomiMatchModes, YomiMatchModes>.Apply(comboBox_YomiMatchMode);

			new ImeDisplayHelper(this);

			tabControl.Focus();

			// A clone, so edits are not applied to the live config until OK.
			Value = program.Config.DeepClone();
		}

		// イベント
		private void button_ActivateKey_Click(object sender, RoutedEventArgs e)
		{
			var window = new Common.KeyCaptureWindow();
			window.Owner = GetWindow(this);
			// A canceled or closed capture window leaves the activation key unchanged.
			if (window.ShowDialog() != true) { return; }

			Value.ActivateKey = window.Value;
		}

		private void button_OK_Click(object sender, RoutedEventArgs e)
		{
			Close();

			// Assigning the whole object publishes the edited settings through the program's
			// Config setter.
			program.Config = Value;
		}

		private void button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
