/*
 * Window for modifying stops, whose constructor only loads its XAML-defined content.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;

    public partial class ModifyStopsView : Window
    {
        public ModifyStopsView()
        {
            InitializeComponent();
        }
    }
}
