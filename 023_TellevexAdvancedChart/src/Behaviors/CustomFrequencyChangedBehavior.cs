/*
 * On every text change of the attached TextBox, replaces blank text with "0", selecting it so the
 * next keystroke overwrites it, and pushes the Text binding to its source at once rather than
 * waiting for the binding's own update trigger.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class CustomFrequencyChangedBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if(AssociatedObject != null)
            {
                AssociatedObject.TextChanged += RaiseTextPropetyChanged;
            }
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.TextChanged -= RaiseTextPropetyChanged;
            base.OnDetaching();
        }

        private void RaiseTextPropetyChanged(object sender, TextChangedEventArgs e)
        {
            var bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            TextBox textBox = AssociatedObject;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                // Setting Text here raises TextChanged again, and that nested call sees "0", which
                // is not blank, and only pushes the source.
                textBox.Text = "0";
                textBox.Select(0, textBox.Text.Length);
            }

            if ( bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }
    }
}
