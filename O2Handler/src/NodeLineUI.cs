/*
 * Wraps a node-line value in a content control that is not a tab stop. A string is first placed in
 * a right-aligned text block trimmed at word boundaries with an ellipsis. Selection changes are
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;
using O2Lib;

namespace O2Handler
{
	class NodeLineUI : INodeLineUI
	{
		public NodeLineUI(string value)
			: this(new TextBlock {
				Text = value,
				TextTrimming = TextTrimming.WordEllipsis,
				TextAlignment = TextAlignment.Right,
			})
		{ }
		public NodeLineUI(object value)
		{
			element.IsTabStop = false;
			element.Content = value;
		}

		#region Fields & Properties

		readonly ContentControl element = new ContentControl();
		UIElement INodeLineUI.Element
		{
			get
			{
				return element;
			}
		}
		
		#endregion

		#region Methods

		void INodeLineUI.SetSelected(bool value)
		{ }

		#endregion
	}
}
