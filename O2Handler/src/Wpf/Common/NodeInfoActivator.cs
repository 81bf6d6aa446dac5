/*
 * Runs a query for the current node only while a WPF element is loaded, and cancels it when the
 * node changes or the element unloads. SetNode and the Loaded and Unloaded events all go through
 * TryUnload and TryLoad. TryUnload cancels the running query and calls clean. TryLoad starts a new
 * query once there is both a node and a loaded element.
 */
using System;
using System.Windows;
using FrozenLib;
using O2Lib;

namespace O2Handler.Wpf.Common
{
    class NodeInfoActivator
    {
        private readonly FrameworkElement element;
        private readonly Func<INode, ICancelable> query;
        private readonly Action clean;
        private INode node;
        private ICancelable cancel;

        public NodeInfoActivator(FrameworkElement element, Func<INode, ICancelable> query) :
            this(element, query, () => { }) { }

        public NodeInfoActivator(FrameworkElement element, Func<INode, ICancelable> query, Action clean)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (query == null) throw new ArgumentNullException("query");
            if (clean == null) throw new ArgumentNullException("clean");

            this.element = element;
            this.query = query;
            this.clean = clean;

            element.Loaded += element_Loaded;
            element.Unloaded += element_Unloaded;
        }

        public void SetNode(INode value)
        {
            // Setting the same node again, compared by reference, keeps the running query.
            if (node == value) return;

            node = value;

            TryUnload();
            TryLoad();
        }

        private void element_Loaded(object sender, RoutedEventArgs e)
        {
            TryLoad();
        }

        private void element_Unloaded(object sender, RoutedEventArgs e)
        {
            TryUnload();
        }

        private void TryLoad()
        {
            if (!element.IsLoaded) return;
            if (node == null) return;

            this.cancel = this.query(node);
        }

        private void TryUnload()
        {
            if (cancel != null)
            {
                cancel.Cancel();
                cancel = null;
            }
            // clean runs on every unload, even when no query was running.
            clean();
        }
    }
}
