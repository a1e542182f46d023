/*
 * Adds an attached string property, VisualState, so a binding or setter can drive a Control's
 * visual state through VisualStateManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class VisualStateManagerHelper : DependencyObject
    {

        public static readonly DependencyProperty VisualStateProperty =
        DependencyProperty.RegisterAttached("VisualState", typeof(string),
        typeof(VisualStateManagerHelper), new PropertyMetadata(OnVisualStateChanged));

        public static string GetVisualState(DependencyObject element)
        {
            return (string)element.GetValue(VisualStateProperty);
        }

        public static void SetVisualState(DependencyObject element, string value)
        {
            element.SetValue(VisualStateProperty, value);
        }

        /// <summary>
        /// Runs on every change. A target that is not a Control throws ArgumentException, a null
        /// new value does nothing, and otherwise the control moves to the named state with
        /// transitions enabled.
        /// </summary>
        private static void OnVisualStateChanged(DependencyObject target, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = target as Control;

            if (element == null)
                throw new ArgumentException("VisualState can only be applied to Control");

            var state = eventArgs.NewValue as string;

            if (state == null)
                return;

            VisualStateManager.GoToState(element, state, true);
        }
    }
}
