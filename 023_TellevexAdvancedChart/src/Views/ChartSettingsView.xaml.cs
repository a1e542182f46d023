namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;

    public partial class ChartSettingsView : Window
    {
        public ChartSettingsView()
        {
            InitializeComponent();
        }
    }
}
