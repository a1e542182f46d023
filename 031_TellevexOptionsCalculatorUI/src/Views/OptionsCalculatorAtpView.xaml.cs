using System.Windows.Controls;

namespace Tellevex.OptionsCalculator.UI.Views
{
    /// <summary>
    /// The probability chart view that Option Analytics embeds in its probability tab.
    /// </summary>
    public partial class OptionsCalculatorAtpView : UserControl
    {
        public OptionsCalculatorAtpView()
        {
            InitializeComponent();
        }
    }
}
