// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Shows the IME composition window at the caret of the focused text box of a window, when
	/// composition starts and whenever the caret moves.
	/// </summary>
	public class ImeDisplayHelper
	{
		private const int CFS_POINT = 0x0002;

		private readonly Window window;

		public ImeDisplayHelper(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");
			this.window = window;
			window.AddHandler(TextCompositionManager.PreviewTextInputStartEvent, new TextCompositionEventHandler((sender, e) => Update()), true);
			window.AddHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler((sender, e) => Update()), true);
		}

		private void Update()
		{
			var textBox = Keyboard.FocusedElement as TextBox;
			var handle = new WindowInteropHelper(this.window).Handle;
			var source = PresentationSource.FromVisual(this.window);
			if (textBox == null || handle == IntPtr.Zero || source == null || !this.window.IsAncestorOf(textBox))
				return;
			var rect = textBox.GetRectFromCharacterIndex(textBox.CaretIndex);
			if (rect.IsEmpty)
				return;
			var point = source.CompositionTarget.TransformToDevice.Transform(textBox.TranslatePoint(rect.TopLeft, this.window));

			var context = ImmGetContext(handle);
			if (context == IntPtr.Zero)
				return;
			try
			{
				var form = new COMPOSITIONFORM { dwStyle = CFS_POINT, x = (int)point.X, y = (int)point.Y };
				ImmSetCompositionWindow(context, ref form);
			}
			finally
			{
				ImmReleaseContext(handle, context);
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct COMPOSITIONFORM
		{
			public int dwStyle;
			public int x;
			public int y;
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("imm32.dll")]
		private static extern IntPtr ImmGetContext(IntPtr hWnd);

		[DllImport("imm32.dll")]
		private static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

		[DllImport("imm32.dll")]
		private static extern bool ImmSetCompositionWindow(IntPtr hIMC, ref COMPOSITIONFORM lpCompForm);
	}
}
