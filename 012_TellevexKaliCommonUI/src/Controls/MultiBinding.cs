using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tellevex.Kali.CommonUI.Controls
{
    /// <summary>
    /// One entry of MultiBindings: the bindings whose values the converter combines into the
    /// target element's property named by TargetProperty.
    /// </summary>
    [ContentProperty("Bindings")]
    public class MultiBinding
    {
        private object _dataContext;

        public MultiBinding()
        {
            Bindings = new Collection<BindingBase>();
        }

        public string TargetProperty { get; set; }

        public IMultiValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public Collection<BindingBase> Bindings { get; private set; }

        /// <summary>
        /// Makes the object the source of every binding that names no source of its own, so those
        /// bindings read it instead of the target element's DataContext. Must be set before the
        /// bindings are applied (they cannot change once in use).
        /// </summary>
        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                foreach (BindingBase bindingBase in Bindings)
                {
                    Binding binding = bindingBase as Binding;
                    if (binding != null && binding.ElementName == null && binding.RelativeSource == null)
                    {
                        binding.Source = value;
                    }
                }
            }
        }
    }
}
