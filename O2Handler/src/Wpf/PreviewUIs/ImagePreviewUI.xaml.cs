/*
 * Shows a node's thumbnail image in a preview whose size follows a focus level. On load it queries
 * the thread's thumbnail loader at the active bounds size, and the query is canceled on unload.
 * When the image arrives, it is fitted to the bounds and IsExists reports whether an image was
 * found.
 */
using FrozenLib;
using FrozenLib.Wpf;
using O2Handler.Components;
using O2Lib;
using O2Lib.Components;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace O2Handler.Wpf.PreviewUIs
{
    public partial class ImagePreviewUI : INodePreviewUI
    {
        private readonly INode node;
        private readonly NodePreviewUISize bounds;
        /// <summary>
        /// Holds a default size until an image arrives, so InactiveWidth and UpdateImageSize use
        /// that default before then.
        /// </summary>
        private NodePreviewUISize size = new NodePreviewUISize();
        private ICancelable cancel;
        private bool isExists;
        private double focusedLevel;

        public ImagePreviewUI(INode node, NodePreviewUISize bounds)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (bounds == null) throw new ArgumentNullException("bounds");
            this.bounds = bounds;
            this.node = node;
            InitializeComponent();
            this.Loaded += this_Loaded;
            this.Unloaded += this_Unloaded;
        }

        public bool IsExists
        {
            get { return isExists; }
            private set
            {
                // The event is raised only when the value changes.
                if (isExists == value) return;
                isExists = value;

                if (IsExistsChanged != null) IsExistsChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsExistsChanged;

        public double InactiveWidth
        {
            get { return size.Inactive.Width; }
        }

        public void SetFocusedLevel(double value)
        {
            focusedLevel = value;
            // Resizes at once with the size currently held, whether or not an image has arrived.
            UpdateImageSize();
        }

        public void SetOpacity(double value)
        {
            this.Opacity = value;
        }

        #region illust

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            var resources = UIThreadResources.GetCurrent();
            // Each Loaded event starts a new query at the active bounds size, and the result
            // arrives through SetImage.
            cancel = resources.ThumbnailLoader.Query(resources.Main, node, bounds.Active, SetImage);
        }

        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (cancel == null) return;

            // Stops an unfinished query; a query that already delivered its image needs no cancel,
            // so an unload after delivery has no effect on it.
            cancel.Cancel();
            cancel = null;
        }

        private void SetImage(ImageSource value)
        {
            image.Source = value;
            if (value != null)
            {
                // Recomputes the size from the image's own dimensions fitted to the bounds. A null
                // image keeps the previous size.
                size = bounds.Adjust(new Size(value.Width, value.Height));
                UpdateImageSize();
            }
            IsExists = value != null;
        }

        private void UpdateImageSize()
        {
            var value = size.GetSize(focusedLevel);
            image.Width = value.Width;
            image.Height = value.Height;
        }

        #endregion
    }
}
