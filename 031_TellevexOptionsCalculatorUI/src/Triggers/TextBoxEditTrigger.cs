/*
 * Fires the attached actions when Enter or Tab is pressed in the TextBox. The Text binding is
 * pushed to its source first, so the actions see the committed value.
 */
namespace Tellevex.OptionsCalculator.UI.Triggers
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class TextBoxEditTrigger : TriggerBase<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Subscribed when attached and removed in OnDetaching, so a detached trigger stops
            // reacting to keys.
            this.AssociatedObject.KeyDown += this.OnEnterKey;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.KeyDown -= this.OnEnterKey;
        }

        private void OnEnterKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Returns null when Text has no binding. In that case the actions still fire, but
                // nothing is pushed to a source.
                BindingExpression binding = this.AssociatedObject.GetBindingExpression(TextBox.TextProperty);

                if (binding != null)
                {
                    binding.UpdateSource();
                }

                // The TextBox that raised the key event is passed as the parameter to every
                // attached action.
                this.InvokeActions(sender);
            }
        }
    }
}
