/*
 * Records one key combination: KeyDown stores and shows the pressed keys, and the first KeyUp
 * after a KeyDown closes the window, with DialogResult false only when Escape is released.
 */
using O2Lib.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace O2Handler.Wpf.Common
{
  /// <summary>
  /// KeyCaptureWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class KeyCaptureWindow : Window
  {
    public KeyCaptureWindow()
    {
      this.InitializeComponent();
      
      Focus();
    }

    private void KeyCaptureWindow_KeyUp(object sender, KeyEventArgs e)
    {
      // A key held before the window opened cannot close it, because KeyUp is ignored until a
      // KeyDown sets captureEnabled.
      if (!captureEnabled || captureFinished) return;

      {
        captureFinished = true;

        DialogResult = e.Key != Key.Escape;
        Close();
      }
    }

    private bool captureEnabled;
    private bool captureFinished;

    private KeySet value = new KeySet(Key.None, ModifierKeys.None);

    private void KeyCaptureWindow_KeyDown(object sender, KeyEventArgs e)
    {
      if (captureFinished) return;

      captureEnabled = true;

      value = KeySet.FromKeyEventArgs(e);
      textBlock_Key.Text = value.ToString();
    }
    
    public KeySet Value
    {
      get { return value; }
    }
  }
}
