/*
 * Three node UI providers, each a NodeUIProvider bound to the node property that supplies its
 * loader. EmptyType marks the providers that take no extra argument; the preview provider takes a
 * size and rejects null.
 */
using System;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Handler.Components
{
	public class  NodeLineUIProvider : NodeUIProvider<INodeLineUILoader, EmptyType, INodeLineUI>
	{
		public NodeLineUIProvider(IBGThreads bg, O2Lib.NodeResolver resolver) : base(bg, resolver, NodeProperties_O2Handler.NodeLineUILoader) { }
	}

	public class NodePreviewUIProvider : NodeUIProvider<INodePreviewUILoader, NodePreviewUISize, INodePreviewUI>
	{
		public NodePreviewUIProvider(IBGThreads bg, O2Lib.NodeResolver resolver, NodePreviewUISize args) : base(bg, resolver, NodeProperties_O2Handler.NodePreviewUILoader, args)
		{
			if (arg == null) { throw new ArgumentNullException("arg"); }
		}
	}

	public class FolderPreviewUIProvider : NodeUIProvider<IFolderPreviewUILoader, EmptyType, IFolderPreviewUI>
	{
		public FolderPreviewUIProvider(IBGThreads bg, O2Lib.NodeResolver resolver) : base(bg, resolver, NodeProperties_O2Handler.FolderPreviewUILoader) { }
	}
}
