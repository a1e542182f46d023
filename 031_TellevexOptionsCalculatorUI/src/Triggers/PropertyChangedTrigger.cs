namespace Tellevex.OptionsCalculator.UI.Triggers
{
    using System.Windows;
    using System.Windows.Interactivity;

    /// <summary>
    /// Custom trigger which controls property changed events
    /// </summary>
    public class PropertyChangedTrigger : TriggerBase<FrameworkElement>
    {
        /// <summary>
        /// Binding property name
        /// </summary>
        public const string BindingPropertyName = "Binding";

        /// <summary>
        /// Private dependency property value
        /// </summary>
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register(
                BindingPropertyName,
                typeof(object),
                typeof(PropertyChangedTrigger),
                new PropertyMetadata(null, BindingValueChanged));

        /// <summary>
        /// Gets or sets current binding property value
        /// </summary>
        public object Binding
        {
            get { return this.GetValue(BindingProperty); }
            set { this.SetValue(BindingProperty, value); }
        }

        /// <summary>
        /// on called method
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
        }

        /// <summary>
        /// on detached method
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        /// <summary>
        /// Binding value changed
        /// </summary>
        /// <param name="obj">Dependency object</param>
        /// <param name="args">Changed events args</param>
        private static void BindingValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var trigger = obj as PropertyChangedTrigger;
            // Fires on every change of the bound value, including the initial binding and changes
            // to null.
            if (trigger != null && trigger.ShouldTriggerFire(args.NewValue))
            {
                trigger.OnPropertyTrigger(args.NewValue);
            }
        }

        /// <summary>
        /// Should Trigger Fire
        /// </summary>
        /// <param name="newValue">New Value</param>
        /// <returns>True always</returns>
        protected virtual bool ShouldTriggerFire(object newValue)
        {
            return true;
        }

        /// <summary>
        /// On Property Trigger
        /// </summary>
        /// <param name="value">Current value</param>
        protected virtual void OnPropertyTrigger(object value)
        {
            // The new value is passed to the actions as their parameter.
            this.InvokeActions(value);
        }
    }
}
