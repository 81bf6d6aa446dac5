/*
 * Provides an editable view for LayeredNs node ids. The factory accepts only ids under the
 * LayeredNs namespace that split into item ids. The view shows those items in a list whose order
 * can be changed and whose entries can be removed, and it rebuilds the combined id from the list
 * on each read.
 */
using FrozenLib;
using FrozenLib.Text;
using FrozenLib.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using O2Lib;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf.NodeIdViews
{
    [NodeIdViewModule]
    public class LayeredNsNodeIdViewFactory : INodeIdViewModule, IFromIdModule
    {
        public Guid Id
        {
            // Returns the same fixed Guid on each call; this identifies the module.
            get { return new Guid("74784556-966e-4be9-969e-83c77299e176"); }
        }

        public string[] Namespaces
        {
            get { return new[] { O2Lib.Namespaces.LayeredNs.Namespace }; }
        }

        public INodeIdView Create(INodeIdViewFactory factory, NodeId id)
        {
            // Returns null for ids outside LayeredNs, and also when ToItemIds cannot split the id.
            if (!id.IsChildOf(O2Lib.Namespaces.LayeredNs.NamespaceId))
                return null;
            var ids = O2Lib.Namespaces.LayeredNs.ToItemIds(id);
            if (ids == null)
                return null;
            var control = new LayeredNsNodeIdView(factory);
            control.SetNodeIds(ids);
            return control;
        }
    }

    public partial class LayeredNsNodeIdView : UserControl, INodeIdView
    {
        /// <summary>
        /// One list entry: a node id and the name that was resolved for it when the id was set.
        /// </summary>
        public class ItemType
        {
            private readonly NodeResolver resolver;
            private NodeId nodeId;
            private string name;

            public ItemType(NodeResolver resolver, NodeId nodeId)
            {
                if (resolver == null) throw new ArgumentNullException("resolver");
                if (nodeId == null) throw new ArgumentNullException("nodeId");
                this.resolver = resolver;

                this.NodeId = nodeId;
            }

            public NodeId NodeId
            {
                get { return nodeId; }
                set
                {
                    if (value == null) throw new ArgumentNullException("value");
                    nodeId = value;
                    // NodeIdChanged is raised before the name is resolved, so a handler of that
                    // event still sees the previous Name.
                    if (NodeIdChanged != null) NodeIdChanged(this, EventArgs.Empty);

                    var node = resolver.GetNodeById(value);
                    // A node the resolver cannot find shows an empty name.
                    if (node == null)
                        name = string.Empty;
                    else
                        name = node.Name;
                    if (NameChanged != null) NameChanged(this, EventArgs.Empty);
                }
            }
            public event EventHandler NodeIdChanged;

            public string Name
            {
                get { return name; }
            }
            public event EventHandler NameChanged;
        }

        private readonly NodeResolver resolver;
        private readonly SelectorHelper<ItemType> helper;
        private readonly INodeIdViewFactory nodeIdViewFactory;
        /// <summary>
        /// The only store of the layers: the list box, the nodeIdViewOwner content and the helper
        /// all use this collection.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<ItemType> items = new System.Collections.ObjectModel.ObservableCollection<ItemType>();

        public LayeredNsNodeIdView(INodeIdViewFactory factory)
        {
            this.resolver = factory.Resolver;
            nodeIdViewFactory = factory;
            InitializeComponent();
            this.listBox_Nodes.ItemsSource = this.items;
            this.nodeIdViewOwner.Content = this.items;

            this.helper = new SelectorHelper<ItemType>(listBox_Nodes, items);
            helper.Button_Up = button_Up;
            helper.Button_Down = button_Down;
            helper.Button_Remove = button_Remove;
            // Up, down and remove actions through the helper raise this view's NodeIdChanged.
            helper.ItemsChanged += RaiseNodeIdChangedEvent;
        }

        public void SetNodeIds(NodeId[] ids)
        {
            // Replaces the existing items; it does not add to them.
            items.Clear();
            foreach (var item in ids)
            {
                items.Add(new ItemType(resolver, item));
            }
            if (items.Count != 0)
            {
                // Selects the first item so the helper's buttons have a target.
                this.listBox_Nodes.SelectedIndex = 0;
            }

            // Raised even when ids is empty.
            RaiseNodeIdChangedEvent();
        }

        #region INodeIdView

        public UIElement UI
        {
            get { return this; }
        }

        public NodeId NodeId
        {
            get
            {
                var ids = new NodeId[items.Count];
                for (int i = 0; i < ids.Length; i++)
                {
                    ids[i] = items[i].NodeId;
                }
                // Combines the item ids in their current list order, so reordering the list
                // changes the resulting id.
                return O2Lib.Namespaces.LayeredNs.ToNodeId(ids);
            }
        }

        public event EventHandler NodeIdChanged;

        #endregion

        public INodeIdViewFactory NodeIdViewFactory
        {
            get { return this.nodeIdViewFactory; }
        }

        public ObservableCollection<ItemType> Items
        {
            get { return this.items; }
        }

        private void RaiseNodeIdChangedEvent(object sender, EventArgs e)
        {
            RaiseNodeIdChangedEvent();
        }

        private void RaiseNodeIdChangedEvent()
        {
            if (NodeIdChanged != null) NodeIdChanged(this, EventArgs.Empty);
        }
    }
}
