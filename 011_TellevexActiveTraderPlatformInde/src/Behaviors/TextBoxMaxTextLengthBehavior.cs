using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// Limits the text to MaxLength through the TextBox's own MaxLength, so typed and pasted text stop at the limit.
    /// </summary>
    public class TextBoxMaxTextLengthBehavior : Behavior<TextBox>
    {
        private int _noteLengthMax = 25;

        public int MaxLength { get { return _noteLengthMax; } set { _noteLengthMax = value; if(AssociatedObject != null) { AssociatedObject.MaxLength = value; } } }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MaxLength = MaxLength;
            AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;
        }

        protected void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Tab)
            {
                return;
            }

            TextBox textBox = (TextBox)sender;
            // The TextBox's own MaxLength stops typed and pasted text at the limit, so editing
            // and navigation keys are never swallowed here.
            if(textBox.MaxLength != MaxLength)
            {
                textBox.MaxLength = MaxLength;
                e.Handled = false;
            }
            else
            {
                e.Handled = false;
            }
        }


        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnAssociatedObjectKeyDown;
        }
    }
}
