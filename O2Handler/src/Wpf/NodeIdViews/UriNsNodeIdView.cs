/*
 * Edits a Uri-namespace node id through a text box and a UseVariable check box. The NodeId getter
 * reads the text as a plain URI or as a bindable one, depending on the check box. The setter
 * chooses the mode by trying to expand the bindable form. Every change to the text or the check
 * box raises NodeIdChanged, and a search wizard dialog can fill in the URI. The factory builds
 * this view only for ids under UriNs.NamespaceId.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using O2Lib;
using O2Handler.Namespaces;

namespace O2Handler.Wpf.NodeIdViews
{
    /// <summary>
    /// UriNsNodeIdView.xaml の相互作用ロジック
    /// </summary>
    public partial class UriNsNodeIdView : UserControl, INodeIdView
    {
        public UriNsNodeIdView()
        {
            InitializeComponent();
            textBox_Uri.TextChanged += RaiseNodeIdChangedEvent;
            this.checkBox_UseVariable.Checked += RaiseNodeIdChangedEvent;
            this.checkBox_UseVariable.Unchecked += RaiseNodeIdChangedEvent;
            this.IsVisibleChanged += this_IsVisibleChanged;
        }

        UIElement INodeIdView.UI
        {
            get { return this; }
        }

        public NodeId NodeId
        {
            get
            {
                if (checkBox_UseVariable.IsChecked == true)
                    return UriNs.BinableUriToNodeId(textBox_Uri.Text);
                else
                    return UriNs.UriToNodeId(textBox_Uri.Text);
            }
            set
            {
                var bindableUri = UriNs.ToBinableUri(value);
                try
                {
                    // If the bindable form expands, the expanded text is shown as a plain URI with
                    // the check box off. If expansion throws or returns null, the raw bindable
                    // text is shown with the box on. Both paths raise NodeIdChanged through the
                    // control events.
                    var expandedUri = new BindableString(bindableUri).ExpandedString;
                    if (expandedUri != null)
                    {
                        checkBox_UseVariable.IsChecked = false;
                        textBox_Uri.Text = expandedUri;
                        return;
                    }
                }
                catch { }
                checkBox_UseVariable.IsChecked = true;
                textBox_Uri.Text = bindableUri;
            }
        }

        private EventHandler NodeIdChangedBackingEvent;
        public event EventHandler NodeIdChanged
        {
            add { NodeIdChangedBackingEvent += value; }
            remove { NodeIdChangedBackingEvent -= value; }
        }

        private void RaiseNodeIdChangedEvent(object sender, EventArgs args)
        {
            if (NodeIdChangedBackingEvent != null)
                NodeIdChangedBackingEvent(this, EventArgs.Empty);
        }

        private UriNsSearchUriWizardDialog searchUriWizard;
        private void wizard_SearchUri_Click(object sender, RoutedEventArgs e)
        {
            // Only one wizard exists at a time; a second click shows and activates the existing
            // one again.
            if (searchUriWizard != null)
            {
                searchUriWizard.Show();
                searchUriWizard.Activate();
                return;
            }
            searchUriWizard = new UriNsSearchUriWizardDialog(textBox_Uri.Text);
            searchUriWizard.Owner = Window.GetWindow(this);
            searchUriWizard.Show();
            // On close, an accepted wizard's result goes through the NodeId setter. The field is
            // cleared either way, so the next click creates a new dialog.
            searchUriWizard.Closed += (_, __) =>
            {
                if (searchUriWizard.IsOK)
                    NodeId = UriNs.BinableUriToNodeId(searchUriWizard.CmdUri);
                searchUriWizard = null;
            };
        }

        private void this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding this view closes any open wizard, and the wizard's Closed handler then clears
            // the field.
            if (IsVisible) return;
            if (searchUriWizard != null)
                searchUriWizard.Close();
        }
    }

    [NodeIdViewModule]
    public class UriNsNodeIdViewFactory : INodeIdViewModule, IFromIdModule
    {
        public Guid Id
        {
            get { return new Guid("534cee54-262e-48c9-9c21-8e3ec8f2e916"); }
        }

        public string[] Namespaces
        {
            get { return new[] { "Uri" }; }
        }

        public INodeIdView Create(INodeIdViewFactory factory, NodeId id)
        {
            if (!id.IsChildOf(UriNs.NamespaceId)) return null;
            return new UriNsNodeIdView { NodeId = id };
        }
    }
}
