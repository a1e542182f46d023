/*
 * Modal dialog for a chart's point-and-figure box size and reversal count: it shows the current
 * values, writes edited ones back to the chart, and rebuilds the bars without moving the visible X
 * range.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.UserControls {
   public partial class PnFChartSettingsView : Window {
      private Chart _chart;
      public PnFChartSettingsView(Chart chart) {
         InitializeComponent();
         _chart = chart;
         if(_chart != null) {
            BoxSizeTextBox.Text = chart.PnFBoxSize.ToString("0.0");
            ReversalBoxesTextBox.Text = chart.PnFReversalBoxes.ToString("0");
         }
      }

      /// <summary>
      /// Parents the dialog to the main window when one exists so it opens centered over it, then
      /// blocks until closed.
      /// </summary>
      public void Show() {
         Window window = Application.Current.MainWindow;
         if(window != null) {
            Owner = window;
         }
         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         ShowDialog();
      }

      private void ApplyBtnClick(object sender, RoutedEventArgs e) {
         if(_chart == null)
            return;

         // Unparsable text keeps the old box size.
         double boxSize = 0;
         if(double.TryParse(BoxSizeTextBox.Text, out boxSize))
            _chart.PnFBoxSize = boxSize;

         double reversalBoxes = 0;
         double.TryParse(ReversalBoxesTextBox.Text, out  reversalBoxes);
         // Rounds with Math.Round's default midpoint-to-even rule, so 2.5 becomes 2 and 3.5
         // becomes 4.
         _chart.PnFReversalBoxes = (int)Math.Round(reversalBoxes);

         _chart.UpdatePnFSettings();

         // The axis range is captured before the bars are rebuilt and restored afterward, so the
         // view keeps its position.
         var min = _chart.XAxis.Minimum;
         var max = _chart.XAxis.Maximum;

         _chart.UpdatePnFBars();
         _chart.XAxis.SetMinMax(min, max);
         _chart.GenerateChart();

         _chart.ShowingPnFModifyWindow = false;
         // Setting DialogResult closes the dialog and becomes ShowDialog's return value.
         DialogResult = true;
      }

      private void CancelBtnClick(object sender, RoutedEventArgs e) {
         _chart.ShowingPnFModifyWindow = false;
         DialogResult = false;
      }
   }
}
