/*
 * Defines a registry of typed node properties. Each static IDef<T> field describes a named
 * property with a default value, an optional fallback computation and an optional rule for
 * resolving the value through other nodes. The static constructor registers these fields by
 * reflection, names each definition after its field and puts it into the name table that GetDef,
 * GetDefAs and IsRegistered consult. A read tries the node's own property first, then the property
 * extensions, then the definition's fallback, and finally the plain default. Resolving goes
 * through a NodeResolver along link or parent chains, and DefExt.ResolveText turns a NodeId result
 * into the target's LocationFullName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FrozenLib;
using FrozenLib.IO;
using System.Reflection;
using System.Net;
using O2Lib.Components;

namespace O2Lib
{
    /// <summary>
    /// 汎用プロパティ定義を保持するクラスです。
    /// </summary>
    public class NodeProperties
    {
        /// <summary>
        /// Appended to a property's name to form the name of its per-node link property, so "Uri"
        /// pairs with "UriLink".
        /// </summary>
        private const string LinkPropertySuffix = "Link";

        #region プロパティ定義

        // NOTE: ここにpropertyの定義を足してください。

        public static readonly IDef<NodeId> LinkTarget = new Def<NodeId>();
        /// <summary>
        /// GetLinkTarget compares this level numerically with the requested one; with the default
        /// Normal, a request for Normal still returns the link.
        /// </summary>
        public static readonly IDef<LinkLevels> LinkLevel = new Def<LinkLevels>(null, LinkLevels.Normal);
        public static readonly IDef<NodeId> GeneralizedNodeId = new Def<NodeId>();
        public static readonly IDef<string> InputText = new Def<string>();
        public static readonly IDef<bool> IsExists = new Def<bool>(null, true);
        public static readonly IDef<bool> IsDust = new Def<bool>(null, false);
        public static readonly IDef<DateTime> LastModified = new Def<DateTime>(null, DateTime.MinValue);
        public static readonly IDef<object> Value = new Def<object>(); // 値
        /// <summary>
        /// A node with no explicit value derives one from other properties (see
        /// ClipboardText_TryGetValue), and resolving can also follow links to other nodes.
        /// </summary>
        public static readonly IDef<string> ClipboardText = new Def<string>().SetTryGetDefault(ClipboardText_TryGetValue).SetResolveAsLink(); // クリップボードに貼り付けるとき使われるテキスト
        public static readonly IDef<LocalPath> FilePath = new Def<LocalPath>().SetResolveAsLink(); // 実在するファイルの場所
        /// <summary>
        /// Falls back to a Uri built from FilePath, and like ClipboardText it can be resolved
        /// through links.
        /// </summary>
        public static readonly IDef<Uri> Uri = new Def<Uri>().SetTryGetDefault(Uri_TryGetValue).SetResolveAsLink();
        public static readonly IDef<bool> IsTemporary = new Def<bool>(null, false);
        public static readonly IDef<Uri> IconUri = new Def<Uri>();
        public static readonly IDef<string> IconPath = new Def<string>();
        /// <summary>
        /// Falls back to downloading the bytes from IconUri when the node stores no IconBytes of
        /// its own.
        /// </summary>
        public static readonly IDef<byte[]> IconBytes = new Def<byte[]>().SetTryGetDefault(IconBytes_TryGetDefault);
        /// <summary>
        /// Lets only one icon download run at a time across all nodes.
        /// </summary>
        private static object downloadLock = new object();
        public static readonly IDef<object> Group = new Def<object>();
        public static readonly IDef<bool> IsHeavy = new Def<bool>(null, false);
        /// <summary>
        /// Because of DenyNull, a stored null reads as the default "/" rather than null.
        /// </summary>
        public static readonly IDef<string> NameSeparator = new Def<string>(null, "/").DenyNull();
        /// <summary>
        /// Resolving this property walks the parent chain (LocationNames_Resolve) and does not fall
        /// back to the plain default.
        /// </summary>
        public static readonly IDef<LocationNameItem[]> LocationNames = new Def<LocationNameItem[]>(null, new LocationNameItem[0]).DenyNull().SetResolve(LocationNames_Resolve);
        public static readonly IDef<string> LocationFullName = new Def<string>(null, string.Empty).DenyNull().SetResolve(LocationFullName_Resolve);
        /// <summary>
        /// Without an explicit value, this property is derived from InputText, FilePath or Uri, in
        /// that order (see CommandLine_TryGetDefault); a stored null becomes the empty string.
        /// </summary>
        public static readonly IDef<string> CommandLine = new Def<string>(null, string.Empty).DenyNull().SetTryGetDefault(CommandLine_TryGetDefault).SetResolveAsLink();
        public static readonly IDef<bool> IsUseHistory = new Def<bool>(null, false);
        public static readonly IDef<bool> IsEnumItems = new Def<bool>(null, true);
        public static readonly IDef<int> SearchDepth = new Def<int>(null, int.MaxValue);
        public static readonly IDef<IFinder> CustomFinder = new Def<IFinder>(null, null).SetResolveAsLink();
        public static readonly IDef<bool> IsInputContext = new Def<bool>(null, false);
        public static readonly IDef<bool> IsRoot = new Def<bool>(null, false);
        public static readonly IDef<string> NodeLineUIText = new Def<string>();

        /// <summary>
        /// The caller must already have checked that name ends with the suffix: "FilePathLink"
        /// becomes "FilePath".
        /// </summary>
        private static string FromLinkPropertyName(string name)
        {
            return name.Substring(0, name.Length - LinkPropertySuffix.Length);
        }

        /// <summary>
        /// An unknown name gets a fresh object-typed definition with a null default. It is not
        /// added to the table, so each such call returns a new instance.
        /// </summary>
        public static IDef GetDef(string name)
        {
            IDef value;
            if (table.TryGetValue(name, out value))
            {
                return value;
            }
            else
            {
                return new Def<object>(name, null).Init(name);
            }
        }

        /// <summary>
        /// A registered definition of a different type makes the cast throw InvalidCastException.
        /// An unknown name yields a new, unstored Def&lt;T&gt; whose default is default(T).
        /// </summary>
        public static IDef<T> GetDefAs<T>(string name)
        {
            IDef value;
            if (table.TryGetValue(name, out value))
            {
                return (IDef<T>)value;
            }
            return new Def<T>(name, default(T)).Init(name);
        }

        /// <summary>
        /// Also accepts a subtype of the registered type, so any type counts for the object-typed
        /// Value. An unregistered NodeId-typed name ending in "Link" is checked against its base
        /// property: with typeof(NodeId), "UriLink" gives true because Uri uses SetResolveAsLink(),
        /// whose Both includes Property.
        /// </summary>
        public static bool IsRegistered(string name, Type type)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (type == null) throw new ArgumentNullException("type");

            IDef def;
            if (table.TryGetValue(name, out def))
            {
                return def.Type.IsAssignableFrom(type);
            }
            else
            {
                if (type == typeof(NodeId) && name.EndsWith(LinkPropertySuffix))
                {
                    name = FromLinkPropertyName(name);
                    if (table.TryGetValue(name, out def))
                    {
                        return def.HasLinkProperty;
                    }
                }
                return false;
            }
        }

        public static bool IsRegistered(string name, Type type, bool allowNullable)
        {
            if (IsRegistered(name, type)) return true;
            // For example, when allowNullable is true, "SearchDepth" with typeof(int?) is
            // unwrapped to int and matches the registered int property.
            return allowNullable && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && IsRegistered(name, type.GetGenericArguments()[0]);
        }

        /// <summary>
        /// Walks the type and then its base types, stopping at the first type that is already
        /// registered, because its bases were handled in its own pass. A name already present in
        /// the table makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static void Register(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");

            for (; type != null; type = type.BaseType)
            {
                if (!RegisterAs(type)) return;
            }
        }

        /// <summary>
        /// Returns false for a type seen before, which tells Register to stop climbing. Otherwise
        /// it registers the public static IDef&lt;T&gt; fields of the type, creating a
        /// parameterless Def&lt;T&gt; for any field that is null. Each field value must implement
        /// IDefInit or the cast throws.
        /// </summary>
        private static bool RegisterAs(Type type)
        {
            if (types.Contains(type)) return false;
            types.Add(type);

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var field in fields)
            {
                // Inherited fields are skipped here, since each base type registers its own fields
                // in its own pass.
                if (field.DeclaringType != type) continue;

                var fieldType = field.FieldType;
                if (!fieldType.IsGenericType || fieldType.GetGenericTypeDefinition() != typeof(IDef<>))
                    continue;

                var def = (IDefInit)field.GetValue(null);
                if (def == null)
                {
                    var ctor = typeof(Def<>).MakeGenericType(fieldType.GetGenericArguments()).GetConstructor(Type.EmptyTypes);
                    def = (IDefInit)ctor.Invoke(null);
                    field.SetValue(null, def);
                }
                // Init must run before the table insert because a definition built with no
                // explicit name only gets its field name here.
                def.Init(field.Name);

                table.Add(def.Name, def);
            }

            return true;
        }

        #endregion

        #region 初期化

        /// <summary>
        /// Returns null when the node's LinkLevel is numerically above level; otherwise it returns
        /// the node's LinkTarget, which may itself be null.
        /// </summary>
        public static NodeId GetLinkTarget(INode node, LinkLevels level)
        {
            if ((int)LinkLevel.GetValue(node) > (int)level) return null;

            return LinkTarget.GetValue(node);
        }

        /// <summary>
        /// Declared after the definition fields, but the field initializers never touch these two
        /// collections; only the static constructor fills them.
        /// </summary>
        private readonly static Dictionary<string, IDef> table = new Dictionary<string, IDef>();
        private readonly static HashSet<Type> types = new HashSet<Type>();

        /// <summary>
        /// Runs after every static field initializer, so all fallback and resolve rules are already
        /// attached when Init fills in names and the default delegates.
        /// </summary>
        static NodeProperties()
        {
            Register(typeof(NodeProperties));
        }

        /// <summary>
        /// The checks use explicit reads of InputText, CommandLine, FilePath and Uri so that their
        /// own fallbacks are not rerun; CommandLine's fallback would rebuild text from the same
        /// InputText, FilePath and Uri. A Value that is not a string is converted only after every
        /// other source has failed.
        /// </summary>
        private static bool ClipboardText_TryGetValue(INode node, out string value)
        {
            // 値を取得する
            var v = Value.GetValue(node);

            // Plainな値を試す
            value = v as string;
            if (value != null) return true;

            // InputTextを試す
            if (InputText.TryGetValueExplicit(node, out value)) return true;

            // CommandLineを試す
            if (CommandLine.TryGetValueExplicit(node, out value)) return true;

            // FilePathを試す
            LocalPath path;
            if (FilePath.TryGetValueExplicit(node, out path))
            {
                value = (string)path;
                return true;
            }

            // Uriを試す
            var uri = Uri.GetValueExplicit(node);
            if (uri != null)
            {
                value = uri.ToString();
                return true;
            }

            // 値から作る
            if (v != null)
            {
                value = v.ToString();
                return true;
            }


            return false;
        }

        /// <summary>
        /// FilePath has no fallback of its own, so this succeeds only when FilePath was stored on
        /// the node or supplied by an extension. A path that Uri cannot parse makes the constructor
        /// throw, and GetValue turns that into a null result.
        /// </summary>
        private static bool Uri_TryGetValue(INode node, out Uri value)
        {
            var filePath = FilePath.GetValue(node);
            if (filePath != null)
            {
                value = new Uri((string)filePath);
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// The download is synchronous and holds downloadLock, so a second request waits until the
        /// first download finishes. A download error propagates to the caller, and GetValue
        /// converts it into the null default.
        /// </summary>
        private static bool IconBytes_TryGetDefault(INode node, out byte[] value)
        {
            var iconUri = IconUri.GetValue(node);
            if (iconUri == null)
            {
                value = null;
                return false;
            }
            // HACK: ダウンロード完了まで、UIスレッドを占拠する
            lock (downloadLock)
            {
                using (var client = new WebClient())
                    value = client.DownloadData(iconUri);
                return true;
            }
        }

        /// <summary>
        /// Walks the chain from GetParentChain, collecting items in chain order. The walk stops at
        /// the first node with explicit LocationNames (added reversed) or explicit LocationFullName
        /// (added as one item). Every other node adds its Name with its own NameSeparator. For
        /// example, if the chain yields X and then Y, and Y stores LocationFullName "root", the
        /// result is [("root", Y's separator), (X.Name, X's separator)].
        /// </summary>
        private static LocationNameItem[] LocationNames_Resolve(NodeResolver resolver, INode node)
        {
            var result = new List<LocationNameItem>();

            foreach (var p in resolver.GetParentChain(node))
            {
                LocationNameItem[] parentValue;
                if (LocationNames.TryGetValue(p, out parentValue))
                {
                    // Added reversed (a copy) so the final Reverse restores its order; the
                    // parent's own array is left as it is.
                    result.AddRange(parentValue.Reverse());
                    break;
                }

                // Read before the LocationFullName check so that a stored full name also carries
                // that node's separator.
                var sep = NameSeparator.GetValue(p);
                string name;
                if (LocationFullName.TryGetValue(p, out name))
                {
                    result.Add(new LocationNameItem(name, sep));
                    break;
                }

                result.Add(new LocationNameItem(p.Name, sep));
            }

            result.Reverse();
            return result.ToArray();
        }

        /// <summary>
        /// Joins the resolved items, writing each item except the last as name plus separator and
        /// the last as its name only. For example, [("a","/"), ("b","/"), ("c","/")] becomes
        /// "a/b/c", and an empty array becomes the empty string.
        /// </summary>
        private static string LocationFullName_Resolve(NodeResolver resolver, INode node)
        {
            var sb = new StringBuilder();
            // Resolve swallows exceptions and falls back to the empty-array default, so this loop
            // always gets an array.
            var names = LocationNames.Resolve(resolver, node);
            for (int i = 0; i < names.Length; i++)
            {
                if (i == names.Length - 1)
                {
                    sb.Append(names[i].Name);
                }
                else
                {
                    sb.Append(names[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tries InputText first, then FilePath passed through CommandLineBuilder.ToCommandLine,
        /// then Uri's AbsoluteUri. Uri's own fallback is built from FilePath, so when this step is
        /// reached only an explicit Uri can succeed. An InputText stored as null still counts as
        /// found, and CommandLine's DenyNull then turns it into the empty string.
        /// </summary>
        private static bool CommandLine_TryGetDefault(INode node, out string value)
        {
            if (InputText.TryGetValue(node, out value))
            {
                return true;
            }

            LocalPath filePath;
            if (FilePath.TryGetValue(node, out filePath))
            {
                value = CommandLineBuilder.ToCommandLine((string)filePath);
                return true;
            }

            Uri uri;
            if (Uri.TryGetValue(node, out uri))
            {
                value = uri.AbsoluteUri;
                return true;
            }

            return false;
        }
        #endregion

        #region Def<T>
        /// <summary>
        /// Describes one property: its name, its type, a default value, optional checks, an
        /// optional fallback and a rule for resolving it. The builder methods return this so calls
        /// can be chained. They must be chained before Init, because Init fills any unset fallback
        /// and resolve rule, and SetTryGetDefault and SetTryResolve throw once those rules are set.
        /// </summary>
        public class Def<T> : IDef<T>, IDefInit
        {
            /// <summary>
            /// A null name means Init later takes the name of the static field that holds the
            /// definition.
            /// </summary>
            public Def(string name, T defValue)
            {
                this.name = name;
                this.defValue = defValue;
            }

            public Def()
                : this(null, default(T))
            {
            }

            
            public string Name
            {
                get { return name; }
            }

            public Type Type
            {
                get { return typeof(T); }
            }

            public bool HasLinkProperty
            {
                get { return hasLinkProperty; }
            }

            object IDef.DefaultValue
            {
                get { return defValue; }
            }

            public T DefaultValue
            {
                get { return defValue; }
            }

            private string name;
            private T defValue;
            /// <summary>
            /// Starts out accepting every value; AddVerify wraps extra checks around it.
            /// </summary>
            private Func<T, bool> verify = _ => true;
            private TryGetValueFunction<T> tryGetDefault;
            private TryResolveFunction<T> tryResolve;
            private bool denyNull;
            private bool hasLinkProperty;

            /// <summary>
            /// Fills only the gaps: a name given to the constructor is kept, and rules that are
            /// already set are left unchanged.
            /// </summary>
            public Def<T> Init(string fieldName)
            {
                if (name == null)
                {
                    name = fieldName;
                }
                if (tryGetDefault == null)
                {
                    tryGetDefault = TryGetDefaultNone;
                }
                if (tryResolve == null)
                {
                    tryResolve = TryResolveNone;
                }
                return this;
            }

            void IDefInit.Init(string fieldName)
            {
                Init(fieldName);
            }
            
            private bool TryGetDefaultNone(INode node, out T value)
            {
                value = default(T);
                return false;
            }

            /// <summary>
            /// When no resolve rule was set, resolving is just a plain read of the node itself.
            /// </summary>
            private bool TryResolveNone(NodeResolver resolver, INode node, out T value)
            {
                return TryGetValue(node, out value);
            }

            /// <summary>
            /// Only a reference type can equal null here, so DenyNull has no effect for value
            /// types. The DenyNull substitution happens before the checks, so the default itself is
            /// never verified: a null NameSeparator returns "/", while a value that fails a check
            /// throws.
            /// </summary>
            private T Verify(T value)
            {
                if (denyNull && value == null)
                {
                    return defValue;
                }
                else if (!verify(value))
                {
                    throw new Exception(string.Format("プロパティ{0}の値が不正です。", Name));
                }
                else
                {
                    return value;
                }
            }

            /// <summary>
            /// A value found by TryGetValueExplicit has already been verified there; only the
            /// fallback's result is verified at this point.
            /// </summary>
            public bool TryGetValue(INode node, out T value)
            {
                if (TryGetValueExplicit(node, out value)) return true;

                if (tryGetDefault(node, out value))
                {
                    value = Verify(value);
                    return true;
                }

                return false;
            }

            public bool TryGetValue(INode node, out object value)
            {
                T v;
                var result = TryGetValue(node, out v);
                if (result)
                {
                    value = v;
                }
                else
                {
                    value = null;
                }
                return result;
            }

            public bool TryGetValueExplicit(INode node, out T value)
            {
                object v;
                // The node's own property named name wins; otherwise each registered property
                // extension gets a chance. A stored object of another type makes the cast throw.
                if (node.GetProperty(name, out v) || FromIDModules<NodePropertyExtensions, INodePropertyExtension, NodePropertyExtensionInfo>.GetInstance().GetNodeProperty(node, this, out v))
                {
                    value = Verify((T)v);
                    return true;
                }
                else
                {
                    value = default(T);
                    return false;
                }
            }

            /// <summary>
            /// Any exception thrown by a cast, a check or a fallback (such as a failed icon
            /// download) is swallowed here and the default is returned. Unlike GetValueExplicit,
            /// this returns defValue rather than default(T): a node with no IsExists gives true
            /// here but false from GetValueExplicit.
            /// </summary>
            public T GetValue(INode node)
            {
                try
                {
                    T value;
                    if (TryGetValue(node, out value)) return value;
                }
                catch
                {
                }
                return defValue;
            }

            public T GetValueExplicit(INode node)
            {
                try
                {
                    T value;
                    if (TryGetValueExplicit(node, out value)) return value;
                }
                catch
                {
                }
                return default(T);
            }

            /// <summary>
            /// Init guarantees a rule exists: either one that was set, or TryResolveNone.
            /// </summary>
            public bool TryResolve(NodeResolver resolver, INode node, out T value)
            {
                return tryResolve(resolver, node, out value);
            }

            /// <summary>
            /// On failure this still hands out default(T), so a value type yields its boxed zero or
            /// false instead of null.
            /// </summary>
            bool IDef.TryResolve(NodeResolver resolver, INode node, out object value)
            {
                T v;
                if (TryResolve(resolver, node, out v))
                {
                    value = v;
                    return true;
                }
                value = default(T);
                return false;
            }
            

            /// <summary>
            /// Exceptions are swallowed and defValue is returned, just as GetValue does.
            /// </summary>
            public T Resolve(NodeResolver resolver, INode node)
            {
                try
                {
                    T value;
                    if (TryResolve(resolver, node, out value)) return value;
                }
                catch
                {
                }
                return defValue;
            }

            public Def<T> DenyNull()
            {
                denyNull = true;
                return this;
            }

            /// <summary>
            /// The older checks run first, and &amp;&amp; stops at the first check that rejects the
            /// value.
            /// </summary>
            public Def<T> AddVerify(Func<T, bool> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                var verifyOld = verify;
                verify = v => verifyOld(v) && value(v);
                return this;
            }

            /// <summary>
            /// Only one fallback may be set; a second call, or a call after Init, throws
            /// InvalidOperationException.
            /// </summary>
            public Def<T> SetTryGetDefault(TryGetValueFunction<T> value)
            {
                if (value == null) throw new ArgumentNullException("value");
                if (tryGetDefault != null) throw new InvalidOperationException();

                tryGetDefault = value;
                return this;
            }

            /// <summary>
            /// The wrapped function always reports success, so with this fallback TryGetValue never
            /// fails unless it throws.
            /// </summary>
            public Def<T> SetGetDefault(Func<INode, T> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                return SetTryGetDefault(delegate(INode node, out T v)
                {
                    v = value(node);
                    return true;
                });
            }

            public Def<T> SetTryResolve(TryResolveFunction<T> value)
            {
                if (value == null) throw new ArgumentNullException("value");
                if (tryResolve != null) throw new InvalidOperationException();

                tryResolve = value;
                return this;
            }

            /// <summary>
            /// The wrapped function always reports success, so Resolve falls back to defValue only
            /// when the function throws.
            /// </summary>
            public Def<T> SetResolve(Func<NodeResolver, INode, T> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                return SetTryResolve(delegate(NodeResolver resolver, INode node, out T v)
                {
                    v = value(resolver, node);
                    return true;
                });
            }

            /// <summary>
            /// Unlike SetTryResolve, this may be called after Init: the earlier rule runs first,
            /// and the new one runs only when the earlier rule fails.
            /// </summary>
            public Def<T> AddTryResolve(TryResolveFunction<T> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                if (tryResolve == null)
                {
                    tryResolve = value;
                }
                else
                {
                    var oldTryResolve = tryResolve;
                    tryResolve = delegate(NodeResolver resolver, INode node, out T v)
                    {
                        return oldTryResolve(resolver, node, out v) || value(resolver, node, out v);
                    };
                }
                return this;
            }

            /// <summary>
            /// Returns the first node in the chain, walked by GetNodeChain with getLink, whose
            /// TryGetValue succeeds, fallback included.
            /// </summary>
            public Def<T> SetResolveAsLink(Func<INode, NodeId> getLink)
            {
                if (getLink == null) throw new ArgumentNullException("getLink");

                return SetTryResolve(delegate(NodeResolver resolver, INode node, out T value)
                {
                    foreach (var p in resolver.GetNodeChain(node, getLink))
                    {
                        if (TryGetValue(p, out value)) return true;
                    }
                    value = default(T);
                    return false;
                });
            }

            /// <summary>
            /// With Property set, a per-node link property named name + "Link" takes precedence;
            /// with Node set, the general LinkTarget is used at level Normal. hasLinkProperty is
            /// set at once because IsRegistered reads it.
            /// </summary>
            public Def<T> SetResolveAsLink(PropertyLinkKinds kinds)
            {
                hasLinkProperty = (kinds & PropertyLinkKinds.Property) != 0;

                IDef<NodeId> linkProperty = null;
                return SetResolveAsLink(node =>
                {
                    if (hasLinkProperty)
                    {
                        // The lookup is deferred to the first resolve because name may still be
                        // null until Init runs. Its result is kept in the captured variable, so
                        // later resolves reuse the same definition.
                        if (linkProperty == null) linkProperty = GetDefAs<NodeId>(name + LinkPropertySuffix);
                        NodeId linkId;
                        if (linkProperty.TryGetValue(node, out linkId)) return linkId;
                    }

                    if ((kinds & PropertyLinkKinds.Node) != 0)
                    {
                        return GetLinkTarget(node, LinkLevels.Normal);
                    }
                    else
                    {
                        return null;
                    }
                });
            }

            public Def<T> SetResolveAsLink()
            {
                return SetResolveAsLink(PropertyLinkKinds.Both);
            }

            /// <summary>
            /// Uses the given property as the link, falling back to the general LinkTarget when
            /// that property yields null. It leaves hasLinkProperty false.
            /// </summary>
            public Def<T> SetResolveAsLinkWith(IDef<NodeId> linkProperty)
            {
                if (linkProperty == null) throw new ArgumentNullException("linkProperty");

                return SetResolveAsLink(node =>
                {
                    return linkProperty.GetValue(node) ?? GetLinkTarget(node, LinkLevels.Normal);
                });
            }
        }
        #endregion

        #region IDef, IDef<T>
        public delegate bool TryGetValueFunction<T>(INode node, out T value);
        public delegate bool TryResolveFunction<T>(NodeResolver resolver, INode node, out T value);

        /// <summary>
        /// This untyped view is what the name table stores, and it is what GetDef and ResolveText
        /// use.
        /// </summary>
        public interface IDef
        {
            string Name { get; }
            Type Type { get; }
            bool HasLinkProperty { get; }

            object DefaultValue { get; }

            bool TryGetValue(INode node, out object value);
            bool TryResolve(NodeResolver resolver, INode node, out object value);
        }

        public interface IDef<T> : IDef
        {
            new T DefaultValue { get; }

            bool TryGetValue(INode node, out T value);
            bool TryGetValueExplicit(INode node, out T value);
            T GetValue(INode node);
            T GetValueExplicit(INode node);
            bool TryResolve(NodeResolver resolver, INode node, out T value);
            T Resolve(NodeResolver resolver, INode node);
        }
        #endregion

        /// <summary>
        /// Node selects the general LinkTarget and Property selects the per-property "Link"
        /// property; the two flags can be combined.
        /// </summary>
        [Flags]
        public enum PropertyLinkKinds
        {
            Node = 0x1,
            Property = 0x2,
            Both = 0x1 | 0x2,
        }

        /// <summary>
        /// Lets the registration code call Init on a definition whose type argument is known only
        /// at run time.
        /// </summary>
        private interface IDefInit : IDef
        {
            void Init(string fieldName);
        }
    }

    public static class DefExt
    {
        /// <summary>
        /// The return value of TryResolve is ignored and only value is checked. A null gives the
        /// empty string, and a NodeId is looked up and replaced by the target node's
        /// LocationFullName. That property always resolves to a string, so the loop ends by the
        /// second pass. A failed value-type property gives its boxed default, such as "False".
        /// </summary>
        public static string ResolveText(this NodeProperties.IDef def, NodeResolver resolver, INode node)
        {
            if (def == null) throw new ArgumentNullException("def");
            if (resolver == null) throw new ArgumentNullException("resolver");

            while (true)
            {
                object value;
                def.TryResolve(resolver, node, out value);

                if (value == null)
                {
                    return string.Empty;
                }

                var link = value as NodeId;
                if (link == null)
                {
                    return value.ToString();
                }


                node = resolver.GetNodeById(link);
                if (node == null)
                {
                    return string.Empty;
                }

                def = NodeProperties.LocationFullName;
            }
        }
    }
}
