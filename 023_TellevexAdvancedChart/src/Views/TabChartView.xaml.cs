/*
 * Chart tab user control that implements IView, whose constructor only loads its XAML content.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows.Controls;
    using Tellevex.Ralrivik.Commons;

    public partial class TabChartView : UserControl, IView
    {
        public TabChartView()
        {
            InitializeComponent(); 
        }
    }
}
