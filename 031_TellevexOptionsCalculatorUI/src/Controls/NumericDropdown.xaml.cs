/*
 * A templated control that holds an OriginalValue number and looks for a Popup named PART_Popup in
 * its template. OnApplyTemplate finds that part, and ClosePopup lets other code shut it when open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    [TemplatePart(Name = PartPopup, Type = typeof(Popup))]
    public class NumericDropdown : Control
    {
        public static readonly DependencyProperty OriginalValueProperty = DependencyProperty.Register("OriginalValue", typeof (double), typeof (NumericDropdown)
            , null);

        private const string PartPopup = "PART_Popup";
        private Popup _popup;

        public NumericDropdown()
        {
            DefaultStyleKey = typeof(NumericDropdown);
        }

        public double OriginalValue
        {
            get { return (double) GetValue(OriginalValueProperty); }
            set { SetValue(OriginalValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The "as" cast yields null if the template lacks the part or it is not a Popup.
            // Before the template is applied _popup is also null, so ClosePopup does nothing in
            // either case.
            _popup = GetTemplateChild(PartPopup) as Popup;
        }

        public void ClosePopup()
        {
            if (_popup != null && _popup.IsOpen)
            {
                _popup.IsOpen = false;
            }
        }
    }
}
