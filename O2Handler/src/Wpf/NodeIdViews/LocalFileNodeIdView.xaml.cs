/*
 * Edits the id of a local-file execution node: text boxes and two combo boxes hold the path,
 * arguments, verb, window style, working directory, user name and password. Reading NodeId copies
 * every field into a LocalFileExecuteInfo and converts it. Writing NodeId spreads a parsed info
 * back into the controls. Each edit raises NodeIdChanged. The two combo helpers supply the
 * window-style and shell-verb choices, and the factory creates the view only for ids under the
 * LocalFile root namespace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FrozenLib;
using FrozenLib.Wpf;
using O2Handler.LocalFileSystem;
using O2Lib;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf.NodeIdViews
{
	internal class ComboBoxHelper_ProcessWindowStyle : O2Handler.Wpf.Common.ComboBoxHelper<ComboBoxHelper_ProcessWindowStyle, ProcessWindowStyle>
	{
		public ComboBoxHelper_ProcessWindowStyle()
			: base(ProcessWindowStyle.Normal, new ItemDef[] {
				new ItemDef(ProcessWindowStyle.Normal, "通常のウィンドウ"),
				new ItemDef(ProcessWindowStyle.Minimized, "最小化"),
				new ItemDef(ProcessWindowStyle.Maximized, "最大化"),
				new ItemDef(ProcessWindowStyle.Hidden, "表示しない"),
			})
		{ }
	}
	internal class ComboBoxHelper_VerbString : O2Handler.Wpf.Common.ComboBoxHelper<ComboBoxHelper_VerbString, string>
	{
		public ComboBoxHelper_VerbString()
			: base(string.Empty, GetItemDefList())
		{ }

		private static ItemDef[] GetItemDefList()
		{
			var result = new List<ItemDef>();
			result.Add(new ItemDef(string.Empty, "既定"));
			result.Add(new ItemDef("open", "開く"));
			result.Add(new ItemDef("edit", "編集"));
			result.Add(new ItemDef("print", "印刷"));
			result.Add(new ItemDef("explore", "エクスプローラ"));
			result.Add(new ItemDef("find", "検索"));
			// Only OS major version 6 and above gets the runas entry.
			if (Environment.OSVersion.Version.Major >= 6)
				result.Add(new ItemDef("runas", "管理者として実行"));
			return result.ToArray();
		}
	}

	/// <summary>
	/// Interaction logic for LocalFileNodeIdView.xaml
	/// </summary>
	public partial class LocalFileNodeIdView : UserControl, INodeIdView
	{
		/// <summary>
		/// This one info object is reused and overwritten on each NodeId read.
		/// </summary>
		private LocalFileExecuteInfo info = new LocalFileExecuteInfo();
		private readonly FrozenLib.Wpf.DependencyPropertyChangedHelper<string> comboBox_Verb_dp_Text;

		public LocalFileNodeIdView()
		{
			InitializeComponent();
			LabelUtility.ApplyTarget(this);

			ComboBoxHelper_ProcessWindowStyle.Apply(comboBox_WindowStyle);
			ComboBoxHelper_VerbString.Apply(comboBox_Verb);
			// Every editable control feeds the same handler, so an edit to any field raises
			// NodeIdChanged.
			this.textBox_FilePath.TextChanged += RaiseNodeIdChangedEvent;
			this.textBox_Arguments.TextChanged += RaiseNodeIdChangedEvent;
			this.textBox_WorkingDirectory.TextChanged += RaiseNodeIdChangedEvent;
			this.textBox_UserName.TextChanged += RaiseNodeIdChangedEvent;
			this.textBox_Password.TextChanged += RaiseNodeIdChangedEvent;
			this.comboBox_Verb.SelectionChanged += RaiseNodeIdChangedEvent;
			// Watching the Text property catches verb edits that change the text without changing
			// the selection.
			this.comboBox_Verb_dp_Text = new FrozenLib.Wpf.DependencyPropertyChangedHelper<string>(this.comboBox_Verb, ComboBox.TextProperty);
			this.comboBox_Verb_dp_Text.ValueChangedAs += RaiseNodeIdChangedEvent;
			this.comboBox_WindowStyle.SelectionChanged += RaiseNodeIdChangedEvent;
		}

		UIElement INodeIdView.UI
		{
			get { return this; }
		}
		public NodeId NodeId
		{
			get
			{
				info.FilePath = this.textBox_FilePath.Text;
				info.Arguments = this.textBox_Arguments.Text;
				info.Verb = ComboBoxHelper_VerbString.GetValueAsString(this.comboBox_Verb);
				// A window style must be selected here, because the unboxing cast fails on a null
				// SelectedValue.
				info.WindowStyle = (ProcessWindowStyle)this.comboBox_WindowStyle.SelectedValue;
				info.WorkingDirectory = this.textBox_WorkingDirectory.Text;
				info.UserName = this.textBox_UserName.Text;
				info.Password = this.textBox_Password.Text;
				return info.ToNodeId();
			}
			set
			{
				// This local variable shadows the info field, so setting NodeId updates only the
				// controls and leaves the field untouched.
				var info = LocalFileExecuteInfo.FromNodeId(value);
				// Each assignment that changes a control fires its handler, so setting NodeId can
				// raise NodeIdChanged several times.
				this.textBox_FilePath.Text = info.FilePath;
				this.textBox_Arguments.Text = info.Arguments;
				ComboBoxHelper_VerbString.SetValueAsString(this.comboBox_Verb, info.Verb);
				this.comboBox_WindowStyle.SelectedValue = info.WindowStyle;
				this.textBox_WorkingDirectory.Text = info.WorkingDirectory;
				this.textBox_UserName.Text = info.UserName;
				this.textBox_Password.Text = info.Password;
			}
		}

		public event EventHandler NodeIdChanged;
		private void RaiseNodeIdChangedEvent(object sender, EventArgs args)
		{
			if (NodeIdChanged != null)
				NodeIdChanged(this, EventArgs.Empty);
		}
	}

	[NodeIdViewModule]
	public class LocalFileNodeIdViewFactory : INodeIdViewModule
	{
		#region INodeIdViewModule メンバ

		public Guid Id
		{
			// A new Guid is parsed on each read, always with the same value.
			get { return new Guid("51088eae-d97f-4b87-834e-5aa8db788b22"); }
		}
		public string[] Namespaces
		{
			get { return new string[] { "LocalFile" }; }
		}
		public INodeIdView Create(INodeIdViewFactory factory, NodeId id)
		{
			// Ids outside LocalFileRoot.NamespaceId yield null and no view.
			if (!id.IsChildOf(LocalFileRoot.NamespaceId)) return null;
			return new LocalFileNodeIdView() { NodeId = id };
		}

		#endregion
	}
}
