/*
 * Extends a content control with a HelpText string dependency property. The constructor points
 * DefaultStyleKey at this type so its look comes from the style defined for HelpDropdown.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    public class HelpDropdown : ContentControl
    {
        public static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register("HelpText", typeof (string), typeof (HelpDropdown), null);

        public HelpDropdown()
        {
            DefaultStyleKey = typeof (HelpDropdown);
        }

        public string HelpText
        {
            get { return (string) GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }
    }
}
