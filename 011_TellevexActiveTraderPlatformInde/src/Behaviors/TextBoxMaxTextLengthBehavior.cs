using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// Swallows keys once the text reaches MaxLength; Tab is always let through so focus can move.
    /// </summary>
    public class TextBoxMaxTextLengthBehavior : Behavior<TextBox>
    {
        private int _noteLengthMax = 25;

        public int MaxLength { get { return _noteLengthMax; } set { _noteLengthMax = value; } }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;
        }

        protected void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Tab)
            {
                return;
            }

            TextBox textBox = (TextBox)sender;
            // Counts current text only, so Back and Delete are also swallowed at the limit, and
            // pasted text is not limited.
            if(textBox.Text.Length >= MaxLength)
            {
                e.Handled = true;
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
