/*
 * Provides a templated control with two string dependency properties, a label and a value, both
 * defaulting to empty strings. The static constructor registers them and sets the default style
 * key to this type, so the control's appearance comes from a theme style keyed by
 * LabelValuePairControl.
 */
using System.Windows;
using System.Windows.Controls;

// ReSharper disable CheckNamespace
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
// ReSharper restore CheckNamespace
{
    public class LabelValuePairControl : Control
    {
        public static readonly DependencyProperty ValueTextProperty;

        public static readonly DependencyProperty LabelTextProperty;

        static LabelValuePairControl()
        {
            ValueTextProperty = DependencyProperty.Register(
                "ValueText",
                typeof (string),
                typeof (LabelValuePairControl),
                new PropertyMetadata(""));

            LabelTextProperty = DependencyProperty.Register(
                "LabelText",
                typeof (string),
                typeof (LabelValuePairControl),
                new PropertyMetadata(""));

            // Overriding the metadata makes WPF look up the implicit style for this exact type
            // rather than the one for a base class.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof (LabelValuePairControl),
                new FrameworkPropertyMetadata(typeof (LabelValuePairControl)));
        }

        public LabelValuePairControl()
        {
        }

        public string LabelText
        {
            get { return (string) GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string ValueText
        {
            get { return (string) GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }
    }
}
