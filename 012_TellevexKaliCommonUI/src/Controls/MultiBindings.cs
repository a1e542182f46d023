/*
 * Holds multi-binding descriptions declared as XAML content. Once the target element loads, each
 * description becomes a WPF MultiBinding on the target's dependency property named by
 * TargetProperty. Initialize must be called before the target's Loaded event fires.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tellevex.Kali.CommonUI.Controls
{
    // used to bind a multi value converter to a target
    [ContentProperty("Bindings")]
    public class MultiBindings : FrameworkElement
    {
        private FrameworkElement _targetElement;

        public ObservableCollection<MultiBinding> Bindings { get; set; } 

        public MultiBindings()
        {
            Bindings = new ObservableCollection<MultiBinding>();
        }

        private void Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the bindings are applied once, even if the target is
            // loaded again later.
            _targetElement.Loaded -= Loaded;

            foreach (var multiBinding in Bindings)
            {
                // The property is found by the WPF naming pattern. A TargetProperty of "Text"
                // looks for a public static field "TextProperty", including fields on base
                // classes. An entry with no match is skipped without error.
                var propertyField = _targetElement.GetType().GetField(multiBinding.TargetProperty + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                
                if (propertyField != null)
                {
                    var wpfBinding = new System.Windows.Data.MultiBinding
                                         {
                                             Converter = multiBinding.Converter, ConverterParameter = multiBinding.ConverterParameter
                                         };

                    foreach (var binding in multiBinding.Bindings)
                    {
                        wpfBinding.Bindings.Add(binding);
                    }

                    var dp = (DependencyProperty)propertyField.GetValue(_targetElement);
                    BindingOperations.SetBinding(_targetElement, dp, wpfBinding);
                }
            }
        }

        public void SetDataContext(object dataContext)
        {
            foreach (var binding in Bindings)
            {
                // Sets DataContext on each description; the WPF bindings are built from these
                // descriptions in Loaded.
                binding.DataContext = dataContext;
            }
        }

        public void Initialize(FrameworkElement targetElement)
        {
            _targetElement = targetElement;
            _targetElement.Loaded += Loaded;
        }
    }
}
