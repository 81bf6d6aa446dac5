/*
 * Exposes other programs' top-level windows as nodes of a Window namespace. WindowNs lists the
 * windows that pass IsAppWindow and wraps each in a WindowNode whose id name is its handle. It
 * keeps its folder cache only while every cached window still exists. WindowNode publishes the
 * owner's executable path, a preview, an icon and a link to the process node, and its Open and
 * Delete methods activate or close the window. WindowIconLoader picks the window's large or small
 * icon.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using FrozenLib.Windows.Win32;
using O2Lib;
using static O2Lib.NodeProperties;
using static O2Lib.NodeMethods;
using O2Lib.Components;

namespace O2Handler.Namespaces
{
    [NamespaceModule]
    public class WindowNs : NsNodeBase, ISubNodeLookupByNameId
    {
        public const string Namespace = @"Window";

        public WindowNs() : base(Namespace) { }

        public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

        /// <summary>
        /// A window counts only if it is a task window, belongs to a process other than this one,
        /// and has a non-empty title, so this program's own windows are left out.
        /// </summary>
        internal static bool IsAppWindow(WindowHandle window)
        {
            return window.IsTaskWindow &&
                window.ProcessId != Process.GetCurrentProcess().Id &&
                0 < window.Text.Length;
        }

        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            return
                from i in WindowHandle.GetWindows()
                where IsAppWindow(i)
                select new WindowNode(this, i) as INode;
        }

        // ウォームアップ時にネームスペースの子ノードを予めすべて取得しておき
        // 後に RequestSubNode する際はこのキャッシュされたノードを使うような
        // 作りにしますが、
        // この名前空間の場合は作成時間が新しくなったからといってすぐに
        // 反映されているとは限り、
        // したがって今後このノードのキャッシュは回避不能であることが
        // ユーザビリティを損なうことになります。
        // よってこのメソッドを呼び出して、キャッシュを無効化することで対処する。
        protected override bool FolderCacheIsAlive(INodeFolder folder, DateTime loaded)
        {
            // The cache stays alive while every cached node still refers to a live window, so one
            // closed window forces a reload. An empty folder counts as alive, since All is true
            // when there are no elements.
            return folder.Nodes.Cast<WindowNode>().All(i => i.Window.IsWindow);
        }

        INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
        {
            // Parses the name as a decimal 64-bit handle, the reverse of WindowNode's id. A
            // non-numeric name makes long.Parse throw, and no IsAppWindow check is applied here.
            return new WindowNode(this, new WindowHandle(new IntPtr(long.Parse(name))));
        }

        /// <summary>
        /// Lets the namespace raise descendant-changed events, which Delete does after closing a
        /// window.
        /// </summary>
        protected override bool IsDescendantChangedSupported
        {
            get { return true; }
        }
    }

    public partial class WindowNode : NamedNodeBase
    {
        private readonly WindowNs ns;
        private readonly WindowHandle window;

        public WindowHandle Window { get { return window; } }

        /// <summary>
        /// The id name is the window handle as a decimal number, which GetSubNodeByName parses
        /// back; the name is the window title.
        /// </summary>
        public WindowNode(WindowNs ns, WindowHandle window)
            : base(ns.Id, window.Handle.ToInt64().ToString(), window.Text)
        {
            this.ns = ns;
            this.window = window;
        }

        [NodeProperty]
        protected object Group
        {
            // Reports the owning process's executable path; the process object is opened only to
            // read its main module and is disposed right after.
            get { using (var process = Process.GetProcessById(window.ProcessId)) return process.MainModule.FileName; }
        }

        [NodeProperty]
        protected INodePreviewUILoader NodePreviewUILoader
        {
            get
            {
                // Without DWM support there is no live preview and the property is null. Otherwise
                // the loader builds a DwmThumbnailUI for this handle within the bounds it is
                // given.
                if (!DwmApi.IsSupported) return null;
                return new Components.NodePreviewUILoader(bounds => new O2Handler.Wpf.PreviewUIs.DwmThumbnailUI(window.Handle, bounds));
            }
        }

        [NodeProperty]
        protected IImageLoader Thumbnail
        {
            get { return WindowThumbnailLoader.FromWindow(window); }
        }

        [NodeProperty]
        protected bool IsTemporary
        {
            get { return true; }
        }

        [NodeProperty]
        protected IImageLoader Icon { get { return new WindowIconLoader(window); } }

        [NodeProperty]
        protected NodeId LinkTarget
        {
            get { return ProcessNs.ProcessIdToNodeId(window.ProcessId); }
        }

        [NodeProperty(AllowNull = true)]
        protected string NodeLineUIText { get { return null; } }

        [NodeProperty]
        protected bool IsExists
        {
            get { return window.IsWindow; }
        }

        [NodeMethod(NodeMethodModes.CanDo)]
        protected void Open()
        {
            // Open and Delete both call CheckWindow first, so a destroyed or hidden window raises
            // an exception instead of being acted on.
            CheckWindow();
            window.Activate();
        }

        [NodeMethod(NodeMethodModes.CanDo)]
        protected void Delete()
        {
            CheckWindow();
            window.Close();
            ns.RaiseDescendantChangedEvent(true);
        }

        private void CheckWindow()
        {
            if (!window.IsWindow) throw new Exception("既にウィンドウが破棄されています。");
            if (!window.IsVisible) throw new Exception("ウィンドウが表示されていません。");
        }
    }

    public class WindowIconLoader : BitmapLoaderBase
    {
        private readonly WindowHandle window;

        internal WindowIconLoader(WindowHandle window)
        {
            this.window = window;
        }

        protected override System.Windows.Media.Imaging.BitmapSource LoadBitmap(System.Windows.Size size)
        {
            // A large request tries the large icon and then the small one; any other size tries
            // small first and then large. The result is null only when the window has neither.
            if (IconSizeExt.FromSize(size) == IconSize.Large)
            {
                return (
                    window.GetIcon(IconSize.Large) ??
                    window.GetIcon(IconSize.Small)
                    );
            }
            else
            {
                return (
                    window.GetIcon(IconSize.Small) ??
                    window.GetIcon(IconSize.Large)
                    );
            }
        }
    }
}
