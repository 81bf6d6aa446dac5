/*
 * Shows the text of one named node property, resolved in the background. Changing Node or
 * PropertyName, or loading the control, aborts any running lookup and clears the text, then starts
 * a new one; unloading only aborts and clears. The lookup is a work flow on the UI thread's Main
 * resource whose iterator yields a background task that resolves the text and then writes the
 * result into propertyText.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FrozenLib.Threading;
using FrozenLib.Threading.WorkFlowTasks;
using O2Lib;
using O2Handler.Components;

namespace O2Handler.Wpf.Common
{
	/// <summary>
	/// NodePropertyControl.xaml の相互作用ロジック
	/// </summary>
	public partial class NodePropertyControl : UserControl
	{
		/// <summary>
		/// The running lookup, or null; only one is kept, so TryUnload aborts a replaced lookup
		/// rather than leaving it running.
		/// </summary>
		IWorkFlowTask task;

		public static readonly DependencyProperty NodeProperty = DependencyProperty.Register(
			"Node", typeof(INode), typeof(NodePropertyControl),
			new UIPropertyMetadata(null, OnNodeChanged));
		public INode Node
		{
			get { return (INode)GetValue(NodeProperty); }
			set { SetValue(NodeProperty, value); }
		}
		static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NodePropertyControl)d).OnNodeChanged((INode)e.OldValue, (INode)e.NewValue);
		}
		void OnNodeChanged(INode oldValue, INode newValue)
		{
			TryUnload();
			TryLoad();
		}

		public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
			"PropertyName", typeof(string), typeof(NodePropertyControl),
			new UIPropertyMetadata(null, OnPropertyNameChanged));
		public string PropertyName
		{
			get { return (string)GetValue(PropertyNameProperty); }
			set { SetValue(PropertyNameProperty, value); }
		}
		static void OnPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NodePropertyControl)d).OnPropertyNameChanged((string)e.OldValue, (string)e.NewValue);
		}
		void OnPropertyNameChanged(string oldValue, string newValue)
		{
			TryUnload();
			TryLoad();
		}

		public NodePropertyControl()
		{
			InitializeComponent();
			Loaded += this_Loaded;
			Unloaded += this_Unloaded;
		}
		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			TryLoad();
		}
		private void this_Unloaded(object sender, RoutedEventArgs e)
		{
			TryUnload();
		}

		void TryLoad()
		{
			// Changes made before the control is loaded do nothing here; this_Loaded starts the
			// lookup later.
			if (IsLoaded == false)
				return;
			var node = Node;
			var name = PropertyName;
			// A null node or a null or empty property name leaves the text empty.
			if (node == null || name == null || name.Length == 0)
				return;
			this.task = new WorkFlow(UIThreadResources.GetCurrent().Main, DoWork(node, name));
			this.task.IsActivated = true;
		}
		void TryUnload()
		{
			if (this.task != null)
			{
				this.task.Abort();
				this.task = null;
			}
			this.propertyText.Text = string.Empty;
		}

		IEnumerable<IWorkFlowTask> DoWork(INode node, string name)
		{
			var resources = UIThreadResources.GetCurrent();
			// The background lambda assigns this captured local, which is read after the yield.
			string text = string.Empty;
			{
				var task = resources.BG.BGInvoke(() =>
				{
					var resolver = resources.Resolver;
					var def = NodeProperties.GetDef(name);
					text = def.ResolveText(resolver, node);
				});
				yield return task;
			}
			propertyText.Text = text;
		}
	}
}
