/*
 * Resolves names in the Icon namespace to nodes that carry an image loader, and builds the NodeIds
 * that point at them. A name is either the fixed folder name or a prefix followed by an argument:
 * res: for a bundled PNG, ext: for a file extension, file: for a local path, and uri: for any URI.
 * GetSubNodeByName turns such a name into a FileIconNode, which reads shell icons from a path, or
 * a UriImageNode, which loads a bitmap from an absolute URI, with relative paths taken against the
 * application directory.
 */
using FrozenLib.IO;
using O2Handler.Windows.Shell;
using O2Lib;
using O2Lib.Components;
using System;

namespace O2Handler.Namespaces
{
    [NamespaceModule]
    public class IconNs : NsNodeBase, ISubNodeLookupByNameId
    {
        //----------------------
        #region Namespace
        //----------------------

        public const string Namespace = "Icon";
        public static readonly NodeId NamespaceId = NodeId.Root["Icon"];

        #endregion

        //----------------------
        #region Name
        //----------------------

        public const string Name_Folder = "folder";

        public const string Name_Search = "search";
        public const string Name_Command = "command";
        public const string Name_Link = "link";
        public const string Name_Dust = "dust";

        #endregion

        //----------------------
        #region NameFormat
        //----------------------

        /// <summary>
        /// 拡張子から取得
        /// </summary>
        /// <remarks>
        /// フォーマット：ext:&lt;拡張子の無い拡張子&gt;
        /// </remarks>
        public const string NamePrefix_Extension = "ext:";

        /// <summary>
        /// URIから取得
        /// </summary>
        /// <remarks>
        /// フォーマット：uri:&lt;URI&gt;
        /// </remarks>
        public const string NamePrefix_Uri = "uri:";

        /// <summary>
        /// ローカルパスから取得
        /// </summary>
        /// <remarks>
        /// フォーマット：file:&lt;ローカルパス&gt;
        /// </remarks>
        public const string NamePrefix_LocalPath = "file:";

        /// <summary>
        /// リソースから取得
        /// </summary>
        /// <remarks>
        /// フォーマット：res:&lt;リソースイメージ名&gt;
        /// </remarks>
        public const string NamePrefix_Res = "res:";

        #endregion


        //-------
        // NodeId
        //-------

        public static readonly NodeId NodeId_Folder = NamespaceId[Name_Folder];

        /// <summary>
        /// Static initializers run in declaration order, so NamespaceId above is already set here.
        /// Example: NodeId_Search carries the name res:search, which GetSubNodeByName maps to
        /// res/images/search.png under the application directory.
        /// </summary>
        public static readonly NodeId NodeId_Search = ToResourceNodeId(Name_Search);
        public static readonly NodeId NodeId_Command = ToResourceNodeId(Name_Command);
        public static readonly NodeId NodeId_Link = ToResourceNodeId(Name_Link);
        public static readonly NodeId NodeId_Dust = ToResourceNodeId(Name_Dust);

        #region メソッド
        /* ------------------------------------------------------------ */

        public IconNs()
            : base(Namespace)
        {
        }

        /// <summary>
        /// ローカルパスからアイコンのNodeIdを作成
        /// </summary>
        /// <param name="path">ローカルパス</param>
        /// <returns></returns>
        public static NodeId FromPath(string path)
        {
            // A pattern such as *.txt becomes the extension id ext:txt; anything else, such as
            // C:\Tools\a.exe, becomes file:C:\Tools\a.exe.
            if (path.StartsWith("*."))
            {
                return FromExtension(path.Substring(2));
            }
            else
            {
                return NamespaceId[NamePrefix_LocalPath + path];
            }
        }

        /// <summary>
        /// 拡張子からアイコンのNodeIdを作成
        /// </summary>
        /// <param name="ext">拡張子(「.」無し)</param>
        /// <returns></returns>
        public static NodeId FromExtension(string ext)
        {
            return NamespaceId.CreateSubId(NamePrefix_Extension + ext);
        }

        /// <summary>
        /// リソースイメージ名からアイコンのNodeIdを作成
        /// </summary>
        private static NodeId ToResourceNodeId(string name)
        {
            return NamespaceId[NamePrefix_Res + name];
        }

        /// <summary>
        /// The fixed folder name is checked before the prefixes, and a name that matches none of
        /// them yields null rather than an exception.
        /// </summary>
        INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
        {
            string argument;
            switch (name)
            {
                case Name_Folder:
                    // The folder icon is taken from the application directory itself.
                    return new FileIconNode(name, IconBasePath, FileIconNode.NodeType.Folder);
            }

            if (TryGetNameArgument(name, NamePrefix_Res, out argument))
            {
                return UriImageNode.Create(new Uri(string.Format("res/images/{0}.png", argument), UriKind.Relative));
            }

            if (TryGetNameArgument(name, NamePrefix_Extension, out argument))
            {
                // Example: ext:txt passes IconBasePath["file.txt"] with the File kind.
                return new FileIconNode(name, IconBasePath["file." + argument], FileIconNode.NodeType.File);
            }

            if (TryGetNameArgument(name, NamePrefix_LocalPath, out argument))
            {
                return new FileIconNode(name, argument, FileIconNode.NodeType.File);
            }

            if (TryGetNameArgument(name, NamePrefix_Uri, out argument))
            {
                Uri uri;
                // A malformed URI gives null, the same result as an unknown name, instead of
                // throwing.
                if (!Uri.TryCreate(argument, UriKind.RelativeOrAbsolute, out uri))
                {
                    return null;
                }

                return UriImageNode.Create(uri);
            }

            return null;
        }

        /// <summary>
        /// Only a leading prefix counts, and the argument is the rest of the name: res:search gives
        /// search, while a bare res: gives an empty argument.
        /// </summary>
        private static bool TryGetNameArgument(string name, string prefix, out string argument)
        {
            if (name.StartsWith(prefix))
            {
                argument = name.Substring(prefix.Length);
                return true;
            }
            else
            {
                argument = null;
                return false;
            }
        }

        /// <summary>
        /// アイコンの基準フォルダ
        /// </summary>
        static LocalPath IconBasePath
        {
            get { return LocalPath.ApplicationDirectory; }
        }

        #endregion

    }

    /// <summary>
    /// A node named within the Icon namespace whose only property is a shell icon loader for a
    /// path; the kind chooses between the folder icon and the file icon.
    /// </summary>
    public class FileIconNode : NamedNodeBase
    {
        #region ファイル種別（FileIconNode.NodeType）
        //==============

        public enum NodeType
        { File, Folder }

        //==============
        #endregion

        readonly NodeType nodeType;
        readonly string filePath;

        #region メソッド
        /* ------------------------------------------------------------ */

        public FileIconNode(string name, string filePath, NodeType nodeType)
            : base(IconNs.NamespaceId, name)
        {
            this.filePath = filePath;
            this.nodeType = nodeType;
        }

        #endregion

        #region 特性
        /* ------------------------------------------------------------ */

        [NodeProperty]
        protected IImageLoader Icon
        {
            // A new loader is built on each read; Folder selects the folder icon kind and every
            // other value selects the file kind.
            get
            {
                return new FileIconLoader(
                    filePath,
                    (nodeType == NodeType.Folder)
                        ? FrozenLib.Windows.Shell.FileIconKinds.Folder
                        : FrozenLib.Windows.Shell.FileIconKinds.File);
            }
        }

        #endregion
    }

    /// <summary>
    /// A node named by its absolute URI string, whose Icon property loads that URI as a bitmap.
    /// </summary>
    public class UriImageNode : NamedNodeBase
    {
        #region メソッド
        /* ------------------------------------------------------------ */

        public static UriImageNode Create(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(new Uri((string)LocalPath.ApplicationDirectory + System.IO.Path.DirectorySeparatorChar), uri);
            }

            return new UriImageNode(uri);
        }

        /// <summary>
        /// Private so every instance goes through Create and its name is always an absolute URI.
        /// </summary>
        private UriImageNode(Uri uri)
            : base(IconNs.NamespaceId, uri.ToString())
        {
            this.uri = uri;
        }

        #endregion

        #region 特性
        /* ------------------------------------------------------------ */

        [NodeProperty]
        public IImageLoader Icon
        {
            // Builds a fresh bitmap loader on each read.
            get { return O2Lib.Components.BitmapLoader.Create(uri); }
        }

        #endregion

        #region フィールド
        /* ------------------------------------------------------------ */

        readonly Uri uri;

        #endregion
    }

}
