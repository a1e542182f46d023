using System;
using System.Windows;

using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// A simple text label specifically for PI; the visual state "Normal" or "Disabled" is selected
    /// in the VisualStateManager according to whether the label is enabled
    /// </summary>
    [TemplateVisualState(GroupName = CommonStatesGroupName, Name = NormalStateName), TemplateVisualState(GroupName = CommonStatesGroupName, Name = DisabledStateName)]
    public class ATLabel : ContentControl
    {
        private const string CommonStatesGroupName = "CommonStates";
        private const string NormalStateName = "Normal";
        private const string DisabledStateName = "Disabled";

        #region Constructors

        /// <summary>
        /// Static constructor; registers <see cref="ATLabel" /> as the default style type
        /// </summary>
        static ATLabel()
        {
            // Makes the control look up its default template keyed by ATLabel instead of
            // inheriting ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ATLabel), new FrameworkPropertyMetadata(typeof(ATLabel)));
        }

        /// <summary>
        /// Default constructor; initializes properties and event handlers
        /// </summary>
        public ATLabel()
        {
            IsEnabledChanged += OnIsEnabledChanged;
            Unloaded += OnATLabelUnloaded;
        }
        #endregion
        private void OnATLabelUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on Unload means a label that is unloaded and later reloaded no longer
            // tracks IsEnabled changes.
            IsEnabledChanged -= OnIsEnabledChanged;
            Unloaded -= OnATLabelUnloaded;
        }

        /// <summary>
        /// If the label 'IsEnabled' is set to false then the visual state is switched to disabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnIsEnabledChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            ATLabel label = (ATLabel)sender;
            // Switches between the two declared states on every IsEnabled change; the state is not
            // applied at construction, so the initial look relies on the template's default.
            VisualStateManager.GoToState(this, label.IsEnabled ? NormalStateName : DisabledStateName, true);
        }
    }
}
