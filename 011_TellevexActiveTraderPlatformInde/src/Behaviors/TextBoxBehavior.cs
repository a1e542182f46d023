/*
 * Gives the attached TextBox three features: select-all on focus, commit on Enter and, unless
 * IsNotUpperCase is set, upper-casing of its text. Enter upper-cases the text, pushes it through
 * the Text binding and selects it again. Losing focus upper-cases the text again. A left click on
 * an unfocused text box is intercepted, so the click only gives focus, which selects all, instead
 * of placing the caret and clearing the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class TextBoxBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;
            AssociatedObject.GotFocus += OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
            AssociatedObject.PreviewMouseLeftButtonDown += OnAssociatedObjectPreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// False by default, so text is upper-cased unless this is set to true.
        /// </summary>
        public bool IsNotUpperCase { get; set; }

        void OnAssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            textbox.SelectAll();
            e.Handled = true;
        }

        void OnAssociatedObjectPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click can land on an inner part of the template, so the loop climbs the visual
            // tree to the enclosing TextBox.
            DependencyObject dependencyObject = e.OriginalSource as UIElement;
            while (dependencyObject != null && !(dependencyObject is TextBox))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (dependencyObject != null)
            {
                var textBox = (TextBox)dependencyObject;
                // Only the first click is swallowed. Once the box has focus, clicks reach it and
                // place the caret normally.
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }


        void OnAssociatedObjectKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            e.Handled = false;
            if (e.Key == Key.Return)
            {
                // Uppercased before the source is updated, so the view model receives the text as shown.
                if (!IsNotUpperCase) textbox.Text = textbox.Text.ToUpper();
                var expression = textbox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                if (expression != null)
                {
                    // Pushes the value to the source explicitly, so Enter commits it even when the
                    // binding would otherwise update only on focus loss.
                    expression.UpdateSource();
                }
                textbox.SelectAll();
                e.Handled = true;
            }
        }

        void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsNotUpperCase)
            {
                TextBox textbox = sender as TextBox;
                textbox.Text = textbox.Text.ToUpper();
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnAssociatedObjectKeyDown;
            AssociatedObject.GotFocus -= OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
            AssociatedObject.PreviewMouseLeftButtonDown -= OnAssociatedObjectPreviewMouseLeftButtonDown;
        }

    }
}
