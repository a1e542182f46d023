/*
 * Patterns and events window, whose constructor only loads its XAML-defined content.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;

    public partial class PatternsAndEventsView : Window
    {
        public PatternsAndEventsView()
        {
            InitializeComponent();
        }
    }
}
