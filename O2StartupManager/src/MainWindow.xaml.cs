/*
 * Shows the shortcuts from the current user's and the all-users startup folders in two lists:
 * shortcuts in their own form, and shortcuts already redirected to O2Handler. The buttons only set
 * each item's Mode. Moving an item between the lists happens in the ModeChanged handler, so the
 * lists change only when a mode change succeeded. Items in RunO2 mode appear in neither list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FrozenLib.IO;
using FrozenLib.Windows.Shell;

namespace O2StartupManager
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();

			InitItems(StartupManager.CreateAsUser());
			InitItems(StartupManager.CreateAsCommon());
		}

		private void InitItems(StartupManager manager)
		{
			foreach (var i in manager.Items) {
				// RunO2 falls through the switch, so those items get no list entry and no
				// ModeChanged subscription.
				switch (i.Mode) {
					case StartupItemMode.Normal:
						items_Normal.Items.Add(i);
						i.ModeChanged += item_ModeChanged;
						break;

					case StartupItemMode.UseO2:
						items_UseO2.Items.Add(i);
						i.ModeChanged += item_ModeChanged;
						break;
				}
			}
		}

		private void toO2_Click(object sender, RoutedEventArgs e)
		{
			// ToArray copies the selection first, because each successful change raises
			// ModeChanged, which removes the item from this list while the loop runs.
			foreach (var item in items_Normal.SelectedItems.Cast<StartupItem>().ToArray())
				ModifyMode(item, StartupItemMode.UseO2);
		}

		private void toNormal_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in items_UseO2.SelectedItems.Cast<StartupItem>().ToArray())
				ModifyMode(item, StartupItemMode.Normal);
		}

		private void toNormalAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in items_UseO2.Items.Cast<StartupItem>().ToArray())
				ModifyMode(item, StartupItemMode.Normal);
		}

		private void ModifyMode(StartupItem item, StartupItemMode mode)
		{
			// The setter throws for RunO2 and can fail on file operations. Catching per item
			// reports that item and lets the loop go on with the rest.
			try {
				item.Mode = mode;
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void item_ModeChanged(object sender, EventArgs e)
		{
			var item = (StartupItem)sender;

			// Mode already holds the new value here, so the item moves to the list that matches
			// it.
			switch (item.Mode) {
				case StartupItemMode.Normal:
					items_UseO2.Items.Remove(item);
					items_Normal.Items.Add(item);
					break;

				case StartupItemMode.UseO2:
					items_Normal.Items.Remove(item);
					items_UseO2.Items.Add(item);
					break;
			}
		}
	}
}
