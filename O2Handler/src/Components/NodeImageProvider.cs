/*
 * Supplies node images of one fixed size by forwarding each query to a shared loader, along with
 * the main-thread owner and the size captured at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FrozenLib;
using FrozenLib.Threading;
using FrozenLib.Wpf;
using O2Handler.Wpf.Common;
using O2Lib;
using O2Lib.Components;
using P = O2Lib.NodeProperties.IDef;

namespace O2Handler.Components
{
	public class NodeImageProvider : INodePropertyProvider<ImageSource>
	{
		/// <summary>
		/// The owner and the loader must be non-null, and the size is stored as given with no
		/// check.
		/// </summary>
		public NodeImageProvider(IMainThread owner, NodeImageLoaderBase loader, Size size)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");
			if (loader == null)
				throw new ArgumentNullException("loader");
			this.owner = owner;
			this.loader = loader;
			this.size = size;
		}

		private readonly IMainThread owner;
		private readonly NodeImageLoaderBase loader;
		private readonly Size size;

		public ICancelable Query(INode node, Action<ImageSource> callback, QueryCacheOptions cacheOption)
		{
			return loader.Query(owner, node, size, callback, cacheOption);
		}
	}
}
