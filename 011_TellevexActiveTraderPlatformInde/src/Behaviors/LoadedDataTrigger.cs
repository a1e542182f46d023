/*
 * Extends the Blend SDK DataTrigger so it also evaluates its binding when the associated element
 * raises Loaded, not only when the bound value changes.
 */
using System.Windows;
using Microsoft.Expression.Interactivity.Core;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class LoadedDataTrigger : global::Microsoft.Expression.Interactivity.Core.DataTrigger
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Loaded exists only on FrameworkElement, so other associated objects get no load-time
            // evaluation.
            var fe = AssociatedObject as FrameworkElement;

            if (fe != null)
            {
                fe.Loaded += (EvaluateBindings);
            }
        }
        protected override void OnDetaching()
        {
            var fe = AssociatedObject as FrameworkElement;
            if (fe != null)
            {
                fe.Loaded -= (EvaluateBindings);
            }
            base.OnDetaching();
        }
        void EvaluateBindings(object sender, RoutedEventArgs e)
        {
            // A Loaded event carries no property-change arguments, so null is passed.
            EvaluateBindingChange(null);
        }
    }
}
