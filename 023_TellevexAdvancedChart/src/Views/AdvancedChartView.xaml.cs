#region Using directives
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.AdvancedChart.ViewModels;
using static Tellevex.WealthLab.Chart.UserControls.Chart;
#endregion
namespace Tellevex.AdvancedChart.Views
{
    /// <summary>
    /// WPF UserControl Class for the AdvancedChartView View.
    /// </summary>
    public partial class AdvancedChartView : UserControl
    {
        /// <summary>
        /// Constructor for the AdvancedChartView
        /// </summary>
        public AdvancedChartView()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
