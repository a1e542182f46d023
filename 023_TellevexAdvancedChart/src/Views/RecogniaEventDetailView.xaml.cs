/*
 * Event detail window, whose constructor only loads its XAML-defined content.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;

    public partial class RecogniaEventDetailView : Window
    {
        public RecogniaEventDetailView()
        {
            InitializeComponent();
        }
    }
}
