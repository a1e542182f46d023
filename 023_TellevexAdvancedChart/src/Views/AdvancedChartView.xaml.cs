#region Using directives
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Adv.Core.Platform.Chart.Controls;
using Tellevex.Adv.Core.Platform.Chart.Primitives;
using Tellevex.Adv.Core.Platform.DataStructures;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.WealthLab.Chart.Resources;
using Tellevex.Adv.Core.Platform.Chart.Constants;
using Tellevex.WealthLab.Resources;
using Tellevex.AdvancedChart.Resources;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Factories;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.AdvancedChart.ViewModels.TimePeriod;
using Tellevex.WealthLab.Indicators.ViewModels;
using Tellevex.WealthLab.Indicators.Models;
using Tellevex.WealthLab.Chart.ViewModels.Frequency;
using static Tellevex.WealthLab.Chart.UserControls.Chart;
using Tellevex.Adv.Core.Platform.Chart.Painters;
using Tellevex.Ralrivik.Commons.Interactivity.Contracts;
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
