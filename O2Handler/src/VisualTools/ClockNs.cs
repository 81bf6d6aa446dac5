/*
 * Registers a non-folder namespace node that shows a clock. Its line UI loader builds a new
 * ClockControl through its factory. Its icon is the Layer_1 image taken from the relative resource
 * VisualTools/Clock.xaml.
 */
using System;
using O2Handler.Components;
using O2Lib;
using O2Lib.Components;
using System.Windows;
using System.Windows.Media;

namespace O2Handler.VisualTools
{
	[NamespaceModule]
	public class ClockNs : NsNodeBase
	{
		public const string Namespace = "VisualTool.Clock";

		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

		public ClockNs()
			: base(Namespace)
		{
		}

		public override FolderLevels FolderLevel =>
			FolderLevels.NonFolder;

		[NodeProperty]
		protected INodeLineUILoader NodeLineUILoader =>
			new NodeLineUILoader(() => new ClockControl());

		[NodeProperty]
		protected IImageLoader Icon
		{
			get
			{
				// The resource dictionary is loaded again on every read of Icon.
				var resources = new ResourceDictionary();
				resources.Source = new Uri("VisualTools/Clock.xaml", UriKind.Relative);
				resources.BeginInit();
				resources.EndInit();
				return new ImageLoader((ImageSource)resources["Layer_1"]);
			}
		}

		/// <summary>
		/// Opening the node, its default method, has no effect.
		/// </summary>
		[NodeMethod(NodeMethodModes.Default)]
		public void Open()
		{
		}
	}
}
