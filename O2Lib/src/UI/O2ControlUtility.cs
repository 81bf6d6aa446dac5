/*
 * Static WPF helpers for input, drag-and-drop and binding. One defers an IME state change until
 * the dispatcher is idle. Another tints a control's background while something is dragged over it.
 * CanDoDragDrop hit-tests under the mouse and walks up the tree to refuse drags that begin on a
 * scroll bar or a list column header. UpdateSource pushes the focused TextBox's text to its
 * binding source.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using FrozenLib.Wpf;

namespace O2Lib.UI
{
    public class O2ControlUtility
    {
        public static void SetInitalImeState(DispatcherObject control, InputMethodState value)
        {
            Action action = () => InputMethod.Current.ImeState = value;
            // ApplicationIdle priority runs the change after pending layout and input work, so it
            // applies to the control as finally shown.
            control.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, action);
        }

        public static void AttachDragTargetDisplay(Control control)
        {
            Brush hl = new SolidColorBrush(ColorUtility.Blend(SystemColors.HighlightColor, 1, SystemColors.WindowColor,
                                                              3));
            control.DragEnter += (sender, e) => { control.Background = hl; };
            // Leave and Drop both clear Background to null rather than restoring any earlier
            // value.
            DragEventHandler ev = (sender, e) => { control.Background = null; };
            control.DragLeave += ev;
            control.Drop += ev;
        }

        public static bool CanDoDragDrop(Control element)
        {
            var pt = Mouse.GetPosition(element);
            // Nothing under the mouse means no drag.
            var result = VisualTreeHelper.HitTest(element, pt);
            if (result == null)
                return false;

            var visual = result.VisualHit;
            DependencyObject parent;

            // Walks from the hit element to the root. Visual and Visual3D nodes use the visual
            // parent. Anything else uses the logical parent, since VisualTreeHelper.GetParent
            // accepts only visuals.
            while (visual != null)
            {
                if (visual is System.Windows.Controls.Primitives.ScrollBar || visual is GridViewColumnHeader)
                    return false;

                if (visual is Visual || visual is Visual3D)
                    parent = VisualTreeHelper.GetParent(visual);
                else
                    parent = LogicalTreeHelper.GetParent(visual);

                visual = parent;
            }
            return true;
        }

        public static void UpdateSource(DependencyObject element)
        {
            // TextBox.Text bindings update on LostFocus by default, so this commits text that has
            // been typed but not yet pushed while the box still has focus.
            var textBox = FocusManager.GetFocusedElement(element) as TextBox;
            if (textBox != null)
            {
                var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                    binding.UpdateSource();
            }
        }
    }
}
