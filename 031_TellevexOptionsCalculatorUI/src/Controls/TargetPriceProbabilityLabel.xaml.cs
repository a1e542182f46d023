/*
 * A WPF user control that shows a header string and a tooltip, both exposed as dependency
 * properties so they can be set or bound from XAML. Changes to TooltipText are copied into the
 * `_tooltip` element through a static change callback; HeaderText has no callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    [TemplateVisualState(Name = ContrastStateNames.HighContrast, GroupName = "ContrastStates")]
    [TemplateVisualState(Name = ContrastStateNames.NormalContrast, GroupName = "ContrastStates")]
    public partial class TargetPriceProbabilityLabel : UserControl
    {
        public static readonly DependencyProperty HeaderTextProperty =
                DependencyProperty.Register("HeaderText", typeof(string), typeof(TargetPriceProbabilityLabel),
                                            new PropertyMetadata(string.Empty));
        public string HeaderText
        {
            get { return (string) GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public static readonly DependencyProperty TooltipTextProperty =
                DependencyProperty.Register("TooltipText", typeof(string), typeof(TargetPriceProbabilityLabel),
                                            new PropertyMetadata(string.Empty, OnTooltipTextChanged));
        public string TooltipText
        {
            get { return (string) GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }
        private static void OnTooltipTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with this control as its owner
            // type.
            var control = (TargetPriceProbabilityLabel) d;
            control._tooltip.Content = e.NewValue;
        }

        public TargetPriceProbabilityLabel()
        {
            InitializeComponent();
        }

        public static class ContrastStateNames
        {
            public const string NormalContrast = "NormalContrast";
            public const string HighContrast = "HighContrast";
        }
    }
}
