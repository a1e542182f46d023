using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Convenience class that allows adding VisualState logic in XAML
    /// </summary>
    public class VisualStateManagerHelper : DependencyObject
    {
        /// <summary>
        /// The visual state to be set
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.RegisterAttached("VisualState", typeof (string), typeof (VisualStateManagerHelper),
                                                new PropertyMetadata(OnVisualStateChanged));

        /// <summary>
        /// Gets the visual state to be set.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static string GetVisualState(DependencyObject element)
        {
            return (string) element.GetValue(VisualStateProperty);
        }

        /// <summary>
        /// Sets the visual state.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetVisualState(DependencyObject element, string value)
        {
            element.SetValue(VisualStateProperty, value);
        }

        /// <summary>
        /// Runs on every change of the attached value, so setting it in XAML or a binding switches
        /// the control's visual state with no code-behind.
        /// </summary>
        private static void OnVisualStateChanged(DependencyObject target, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Only a Control can go to a visual state; any other element is rejected with an
            // exception rather than ignored.
            var element = target as Control;

            if (element == null)
            {
                throw new System.ArgumentException("VisualState can only be applied to Control");
            }
            var newValue = eventArgs.NewValue as string;
            // Clearing the value (null) leaves the control in its current state instead of trying
            // to go to a state with no name.
            if (newValue == null)
            {
                return;
            }

            // The final argument asks for the state transitions to play rather than jumping
            // straight to the state.
            VisualStateManager.GoToState(element, newValue, true);
        }
    }
}
