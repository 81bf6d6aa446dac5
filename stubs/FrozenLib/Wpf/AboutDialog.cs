// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Version dialog of the running program: its icon, product name, version and copyright,
	/// read from the entry assembly, and a link to its page when one is known.
	/// </summary>
	public class AboutDialog : Window
	{
		/// <summary>
		/// The address that SetAppUriRelative is relative to; while it is null no link is shown.
		/// </summary>
		public static Uri BaseUri { get; set; }

		private readonly Image icon = new Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
		private readonly TextBlock link = new TextBlock { Visibility = Visibility.Collapsed };

		public AboutDialog()
		{
			var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
			var copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
			string name = product != null ? product.Product : assembly.GetName().Name;

			Title = name;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			var texts = new StackPanel();
			texts.Children.Add(new TextBlock { Text = name, FontWeight = FontWeights.Bold });
			texts.Children.Add(new TextBlock { Text = "Version " + assembly.GetName().Version });
			if (copyright != null)
				texts.Children.Add(new TextBlock { Text = copyright.Copyright });
			texts.Children.Add(this.link);

			var ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
			ok.Click += (sender, e) => Close();

			var body = new DockPanel { Margin = new Thickness(12) };
			DockPanel.SetDock(ok, Dock.Bottom);
			body.Children.Add(ok);
			body.Children.Add(this.icon);
			body.Children.Add(texts);
			Content = body;
		}

		/// <summary>
		/// Shows the icon stored as a WPF resource of the entry assembly under the given name (for
		/// example "o2.ico"), in the dialog and as the window icon.
		/// </summary>
		public void SetAppIcon(string resourceName)
		{
			// Touching PackUriHelper registers the pack: scheme even before an Application exists.
			var image = BitmapFrame.Create(new Uri(System.IO.Packaging.PackUriHelper.UriSchemePack + "://application:,,,/" + resourceName, UriKind.Absolute));
			this.icon.Source = image;
			Icon = image;
		}

		/// <summary>
		/// Sets the program's page, relative to BaseUri, as a link that opens in the browser.
		/// </summary>
		public void SetAppUriRelative(string relativeUri)
		{
			this.link.Inlines.Clear();
			this.link.Visibility = Visibility.Collapsed;
			if (BaseUri == null)
				return;
			var uri = new Uri(BaseUri, relativeUri);
			var hyperlink = new Hyperlink(new Run(uri.ToString())) { NavigateUri = uri };
			hyperlink.RequestNavigate += (sender, e) => Process.Start(e.Uri.ToString());
			this.link.Inlines.Add(hyperlink);
			this.link.Visibility = Visibility.Visible;
		}
	}
}
