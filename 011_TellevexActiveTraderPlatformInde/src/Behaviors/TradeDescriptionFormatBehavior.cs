/*
 * Selects all the text when the TextBox gets focus and pushes the text to its binding on Return.
 * Unless IsNotUpperCase is set, it also upper-cases the text on Return and on focus loss.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class TradeDescriptionFormatBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Defaults to false, so upper-casing is on unless this is set.
        /// </summary>
        public bool IsNotUpperCase { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;
            AssociatedObject.GotFocus += OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
        }

        private void OnAssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            // The handlers cast sender to TextBox, which matches the attached object, so txtBox here
            // is the attached TextBox.
            TextBox txtBox = sender as TextBox;
            txtBox.SelectAll();
        }

        private void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBox = sender as TextBox;

            e.Handled = false;

            if (e.Key == Key.Return)
            {
                var bindingExpression = txtBox.GetBindingExpression(TextBox.TextProperty);
                // The source is updated before upper-casing, so at this point it receives the text
                // as typed.
                bindingExpression.UpdateSource();
                if (!IsNotUpperCase)
                {
                    txtBox.Text = txtBox.Text.ToUpper();
                }

                txtBox.SelectAll();
                // The text is selected again, so the next keystroke replaces it.
                e.Handled = true;
            }
        }

        private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsNotUpperCase)
            {
                TextBox txtBox = sender as TextBox;
                txtBox.Text = txtBox.Text.ToUpper();
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnAssociatedObjectKeyDown;
            AssociatedObject.GotFocus -= OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
        }
    }
}
