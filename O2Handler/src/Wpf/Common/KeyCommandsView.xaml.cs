/*
 * Edits the key bindings of one verb as a list. Each row wraps a KeyCommandOfVerb, and Items loads
 * rows from and returns them as that same type, the shape KeyCommandsDB.Update takes. New keys
 * come from a modal KeyCaptureWindow, rows are removed with a button or the Delete key, and the
 * arguments combo box draws its choices and labels from ComboBoxHelper_ArgumentsModes.
 */
using FrozenLib;
using O2Handler.Components.KeyCommands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace O2Handler.Wpf.Common
{
    /// <summary>
    /// KeyCommandsView.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyCommandsView : UserControl
    {
        KeyCommandsDB keyCommands;
        /// <summary>
        /// Bound as the list's ItemsSource, so rows added or removed here show in the list at once.
        /// </summary>
        ObservableCollection<ItemType> items = new ObservableCollection<ItemType>();

        public KeyCommandsView()
        {
            InitializeComponent();

            ComboBoxHelper<ComboBoxHelper_ArgumentsModes, O2Lib.Components.ArgumentsModes>.Apply(comboBox_Arguments);

            this.listView_Items.ItemsSource = items;
            this.listView_Items.KeyDown += new KeyEventHandler(listView_Items_KeyDown);
        }

        /// <summary>
        /// Rejects null and stores the table in keyCommands.
        /// </summary>
        public void Init(KeyCommandsDB keyCommands)
        {
            if (keyCommands == null)
            {
                throw new ArgumentNullException("keyCommands");
            }
            this.keyCommands = keyCommands;
        }

        /// <summary>
        /// A row wrapper for binding: each setter writes into the wrapped command and raises the
        /// matching Changed event, which WPF binding treats as the change notice for the property
        /// of that name.
        /// </summary>
        class ItemType
        {
            public ItemType(KeyCommandOfVerb cmd)
            {
                this.cmd = cmd;
            }

            /// <summary>
            /// A freshly captured key starts non-global, with no arguments and NonRecord.
            /// </summary>
            public ItemType(O2Lib.UI.KeySet key)
                : this(new KeyCommandOfVerb(new KeyTrigger(key, false), O2Lib.Components.ArgumentsModes.None, O2Lib.Components.CmdRecordModes.NonRecord))
            {
            }

            public O2Lib.UI.KeySet Key
            {
                get { return cmd.Trigger.Key; }
                set
                {
                    // The trigger is read out, changed and assigned back as a whole, so the change
                    // reaches cmd even when Trigger returns a copy.
                    var trigger = cmd.Trigger;
                    trigger.Key = value;
                    cmd.Trigger = trigger;
                    if (KeyChanged != null) KeyChanged(this, EventArgs.Empty);
                }
            }
            public event EventHandler KeyChanged;

            public bool IsGlobal
            {
                get { return cmd.Trigger.IsGlobal; }
                set
                {
                    var trigger = cmd.Trigger;
                    trigger.IsGlobal = value;
                    cmd.Trigger = trigger;
                    if (IsGlobalChanged != null) IsGlobalChanged(this, EventArgs.Empty);
                }
            }
            public event EventHandler IsGlobalChanged;

            public O2Lib.Components.ArgumentsModes ArgumentsMode
            {
                get { return cmd.ArgumentsMode; }
                set
                {
                    cmd.ArgumentsMode = value;
                    if (ArgumentsModeChanged != null) ArgumentsModeChanged(this, EventArgs.Empty);
                }
            }
            public event EventHandler ArgumentsModeChanged;

            public O2Lib.Components.CmdRecordModes CmdRecordMode
            {
                get { return cmd.CmdRecordMode; }
                set
                {
                    cmd.CmdRecordMode = value;
                    if (CmdRecordModeChanged != null) CmdRecordModeChanged(this, EventArgs.Empty);
                }
            }
            public event EventHandler CmdRecordModeChanged;

            public string ArgumentsModeDisplay { get { return ComboBoxHelper<ComboBoxHelper_ArgumentsModes, O2Lib.Components.ArgumentsModes>.ToString(ArgumentsMode); } }
            /// <summary>
            /// Forwards to ArgumentsModeChanged, so the displayed label refreshes whenever the mode
            /// changes.
            /// </summary>
            public event EventHandler ArgumentsModeDisplayChanged
            {
                add { ArgumentsModeChanged += value; }
                remove { ArgumentsModeChanged -= value; }
            }

            public KeyCommandOfVerb Value { get { return cmd; } }

            KeyCommandOfVerb cmd;
        }

        /// <summary>
        /// The getter is lazy and yields each row's current command. The setter replaces every row
        /// and selects the first one, leaving no selection when the input is empty.
        /// </summary>
        public IEnumerable<KeyCommandOfVerb> Items
        {
            get
            {
                foreach (var item in items)
                {
                    yield return item.Value;
                }
            }
            set
            {
                items.Clear();
                foreach (var item in value)
                {
                    items.Add(new ItemType(item));
                }

                if (items.Count != 0)
                {
                    listView_Items.SelectedIndex = 0;
                }
            }
        }

        //--------------

        private void button_Add_Click(object sender, RoutedEventArgs e)
        {
            var captureWindow = new KeyCaptureWindow();
            captureWindow.Owner = Window.GetWindow(this);
            var result = captureWindow.ShowDialog();
            // False and null both count as cancel, and in that case nothing is added.
            if ((result ?? false) == false)
            {
                return;
            }
            items.Add(new ItemType(captureWindow.Value));
            // Selects the new row, which is the last in the list.
            listView_Items.SelectedIndex = items.Count - 1;
        }

        private void button_Remove_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedItem();
        }

        private void button_Key_Click(object sender, RoutedEventArgs e)
        {
            var selectedIndex = listView_Items.SelectedIndex;
            // Without a selection there is no row to rekey, so the dialog is not shown.
            if (selectedIndex == -1)
            {
                return;
            }

            var captureWindow = new KeyCaptureWindow();
            captureWindow.Owner = Window.GetWindow(this);
            var captured = captureWindow.ShowDialog();
            if ((captured ?? false) == false)
            {
                return;
            }

            // Only the key changes; the row keeps its global flag and both modes.
            items[selectedIndex].Key = captureWindow.Value;
        }

        void listView_Items_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveSelectedItem();
                // Marks the key as handled so Delete is not processed further.
                e.Handled = true;
            }
        }

        void RemoveSelectedItem()
        {
            // Does nothing when no row is selected.
            var selectedIndex = listView_Items.SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }
            items.RemoveAt(selectedIndex);
        }

    }
}
