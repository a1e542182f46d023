// Stand-in for the outside library Telerik RadControls for WPF: reads a column's binding on an item
// outside the visual tree (for sorting and export).
namespace Telerik.Windows.Controls.GridView
{
    using System.Windows;
    using System.Windows.Data;

    internal sealed class BindingEvaluator : DependencyObject
    {
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(BindingEvaluator));

        /// <summary>The value the binding (its path and converter) gives for the item; null for no binding or item.</summary>
        internal static object Evaluate(Binding binding, object item)
        {
            if (binding == null || item == null)
            {
                return null;
            }

            var oneTime = new Binding
            {
                Path = binding.Path,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                ConverterCulture = binding.ConverterCulture,
                Mode = BindingMode.OneTime,
                Source = item
            };
            var evaluator = new BindingEvaluator();
            BindingOperations.SetBinding(evaluator, ValueProperty, oneTime);
            object value = evaluator.GetValue(ValueProperty);
            BindingOperations.ClearBinding(evaluator, ValueProperty);
            return value == DependencyProperty.UnsetValue ? null : value;
        }
    }
}
