/*
 * Wraps a UIElement as a box: setters change its required, outside, opacity and width states, and
 * events report when the UI width or the UI's existence changes.
 */
using System;
using System.Windows;
using FrozenLib.Wpf;

namespace O2Handler.Wpf.PreviewUIs
{
	public interface IUIBox
	{
		UIElement Element { get; }

		bool BoxIsFocused { get; set; }
		void SetRequired(bool value);
		void SetOutside(bool value);
		void SetOpacity(double value);
		double UIWidth { get; }
		event EventHandler UIWidthChanged;
		void SetUIWidth(double value);
		bool IsUIExists { get; }
		event EventHandler IsUIExistsChanged;
	}
}
