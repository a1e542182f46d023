/*
 * Shows the date, open, high, low and close of one bar, then one row per plotted series with its
 * value at that bar, grouped by pane. Each call to Update rebuilds the changing part of the grid.
 * It removes the elements it added last time, cuts the grid back to its first six rows, and then
 * walks every pane's plotted objects, letting RenderSeriesStyle append rows. The _rowIDX and
 * _lastPane fields carry the next free row and the pane of the previous row between those calls.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Models;
    using SeriesStyles;

    #endregion

    /// <summary>
    /// Interaction logic for DataWindow.xaml
    /// </summary>
    public partial class DataWindow
    {
        #region Fields

        /// <summary>
        /// Holds every element added at run time, so the next Update can take exactly these out of
        /// the grid and keep the fixed elements.
        /// </summary>
        private readonly List<UIElement> _children = new List<UIElement>();
        private ChartPane _lastPane;
        private int _rowIDX;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataWindow"/> class.
        /// </summary>
        public DataWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the specified chart.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="bar">The bar.</param>
        public void Update(Chart chart, int bar)
        {
            // A bar of -1 means there is nothing to show, so the window keeps whatever it showed
            // before.
            if (bar == -1)
                return;

            Bars bars = chart.Bars;
            this.tbkDate.Text = bars.Date[bar].ToString("MM/dd/yyyy");
            this.tbkOpen.Text = bars.Open[bar].ToString("N2");
            this.tbkHigh.Text = bars.High[bar].ToString("N2");
            this.tbkLow.Text = bars.Low[bar].ToString("N2");
            this.tbkClose.Text = bars.Close[bar].ToString("N2");

            this.line1.X2 = this.ActualWidth - 16;

            while (this._children.Count > 0)
            {
                gridData.Children.Remove(_children[0]);
                _children.RemoveAt(0);
            }

            // The first six rows are kept for the fixed fields, and series rows always start at
            // index 6.
            while (gridData.RowDefinitions.Count > 6)
                gridData.RowDefinitions.RemoveAt(6);
            this._rowIDX = 6;

            // Starting with the first pane means no divider is drawn above that pane's series.
            // Example: two series in pane 0 and one in pane 1 fill rows 6 and 7, put a divider in
            // row 8 and the third series in row 9, which leaves ten row definitions.
            this._lastPane = chart.Panes[0];

            foreach (ChartPane pane in chart.Panes)
            {
                foreach (PlottedObject plottedObject in pane.PlottedObjects)
                {
                    SeriesStyle ss;
                    if (plottedObject is SeriesStyle)
                    {
                        ss = plottedObject as SeriesStyle;
#pragma warning disable 612,618
                        this.RenderSeriesStyle(ss, pane, bar);
#pragma warning restore 612,618
                        this._rowIDX++;
                    }
                    else if (plottedObject is DualSeriesStyle)
                    {
                        // A dual style takes two rows, one for each of its line styles, and other
                        // plotted object types get no row.
                        DualSeriesStyle dss = plottedObject as DualSeriesStyle;

                        ss = dss.LineSeriesStyle1;

#pragma warning disable 612,618
                        this.RenderSeriesStyle(ss, pane, bar);
#pragma warning restore 612,618
                        this._rowIDX++;

                        ss = dss.LineSeriesStyle2;

#pragma warning disable 612,618
                        this.RenderSeriesStyle(ss, pane, bar);
#pragma warning restore 612,618
                        this._rowIDX++;
                    }
                }
            }
        }
        private void RenderSeriesStyle(SeriesStyle ss, ChartPane pane, int bar)
        {
#pragma warning disable 612,618
            // A divider row spanning both columns is added only when this series belongs to a
            // different pane than the previous row. A pane with no series styles therefore gets no
            // divider.
            if (pane != this._lastPane)
            {
                this.gridData.RowDefinitions.Add(new RowDefinition());

                Line divider = new Line();
                divider.Stroke = new SolidColorBrush(Colors.Black);
                divider.StrokeThickness = 1;
                divider.HorizontalAlignment = HorizontalAlignment.Center;
                divider.X2 = this.ActualWidth - 16;
                divider.Margin = new Thickness(2);
                Grid.SetColumnSpan(divider, 2);
                Grid.SetRow(divider, this._rowIDX);

                this.gridData.Children.Add(divider);
                this._children.Add(divider);

                this._rowIDX++;

                this._lastPane = pane;
            }

            // The series description, coloured like the series, goes in column 0 and its value at
            // bar goes right-aligned in column 1 of one new row. The caller advances _rowIDX
            // afterwards.
            this.gridData.RowDefinitions.Add(new RowDefinition());

            TextBlock label = new TextBlock();
            label.Margin = new Thickness(4, 2, 2, 2);
            label.Text = ss.Series.Description;
            label.Foreground = new SolidColorBrush(ss.Color);
            label.FontWeight = FontWeights.Bold;

            Grid.SetRow(label, this._rowIDX);

            this.gridData.Children.Add(label);
            this._children.Add(label);

            TextBlock value = new TextBlock();
            value.Margin = new Thickness(2, 2, 4, 2);
            value.Text = ss.Series[bar].ToString("N2");
            value.HorizontalAlignment = HorizontalAlignment.Right;

            Grid.SetRow(value, this._rowIDX);
            Grid.SetColumn(value, 1);

            this.gridData.Children.Add(value);
            this._children.Add(value);
#pragma warning restore 612,618
        }

        #endregion
    }
}
