/*
 * Extends a ComboBox with a HeaderText string dependency property for its template. Setting
 * DefaultStyleKey to this type makes it take the style defined for this class instead of the
 * ComboBox style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    public class DropdownHeaderedListbox : ComboBox
    {
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof (string), typeof (DropdownHeaderedListbox), null);

        public DropdownHeaderedListbox()
        {
            DefaultStyleKey = typeof (DropdownHeaderedListbox);
        }

        public string HeaderText
        {
            get { return (string) GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }
    }
}
