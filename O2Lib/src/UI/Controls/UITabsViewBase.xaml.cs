using System.Windows;
using System.Windows.Controls;

namespace O2Lib.UI.Controls {
	/// <summary>
	/// Interaction logic for UITabsViewBase.xaml
	/// </summary>
	public partial class UITabsViewBase : UserControl {
		/// <summary>
		/// Base control whose Canvas holds the tab markers drawn by UITabsView.
		/// </summary>
		public UITabsViewBase() {
			this.InitializeComponent();
		}
	}
}
