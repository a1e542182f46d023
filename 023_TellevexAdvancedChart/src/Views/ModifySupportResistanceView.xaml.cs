/*
 * Support and resistance editing window, whose constructor only loads its XAML content.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;

    public partial class ModifySupportResistanceView : Window
    {
        public ModifySupportResistanceView()
        {
            InitializeComponent();
        }
    }
}
