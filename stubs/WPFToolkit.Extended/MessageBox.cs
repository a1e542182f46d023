// Stand-in for an outside library: the Extended WPF Toolkit's MessageBox (WPFToolkit.Extended).
// Only the call the program makes is held; it shows the standard WPF message box.
using System.Windows;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// Message box owned by a window. The owner, text, caption, buttons and image are handed on
    /// to <see cref="System.Windows.MessageBox"/> unchanged.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // System.Windows.MessageBox refuses a null owner, so the box is then shown without one.
            if (owner == null)
            {
                return System.Windows.MessageBox.Show(messageText, caption, button, icon);
            }

            return System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }
}
