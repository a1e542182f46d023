// Stand-in for the outside library Telerik RadControls for WPF: the chart model the project reads back
// (series, data points, selection, x-axis tick labels). The chart's drawing is not rebuilt: the control
// holds the model and draws nothing of its own.
namespace Telerik.Windows.Controls
{
    using System.Windows.Controls;
    using Telerik.Windows.Controls.Charting;

    public class RadChart : Control
    {
        private readonly ChartDefaultView _defaultView = new ChartDefaultView();

        public ChartDefaultView DefaultView
        {
            get { return _defaultView; }
        }
    }
}

namespace Telerik.Windows.Controls.Charting
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>The chart's default layout, holding its one chart area.</summary>
    public class ChartDefaultView
    {
        private readonly ChartArea _chartArea = new ChartArea();

        public ChartArea ChartArea
        {
            get { return _chartArea; }
        }
    }

    /// <summary>The plot: its series, the data points selected in them and the x axis.</summary>
    public class ChartArea : Control
    {
        private readonly ObservableCollection<DataSeries> _dataSeries = new ObservableCollection<DataSeries>();
        private readonly ObservableCollection<DataPoint> _selectedItems = new ObservableCollection<DataPoint>();
        private readonly AxisX _axisX = new AxisX();

        public ObservableCollection<DataSeries> DataSeries
        {
            get { return _dataSeries; }
        }

        public ObservableCollection<DataPoint> SelectedItems
        {
            get { return _selectedItems; }
        }

        public AxisX AxisX
        {
            get { return _axisX; }
        }

        public void ClearSelection()
        {
            _selectedItems.Clear();
        }

        /// <summary>Adds the points that belong to a series of this area to the selection.</summary>
        public void SelectItems(IEnumerable<DataPoint> points)
        {
            foreach (var point in points.Where(p => !_selectedItems.Contains(p) && _dataSeries.Any(series => series.Contains(p))))
            {
                _selectedItems.Add(point);
            }
        }
    }

    /// <summary>A series: its data points in order.</summary>
    public class DataSeries : ObservableCollection<DataPoint>
    {
    }

    /// <summary>A point of a series, made from a data item.</summary>
    public class DataPoint
    {
        public object DataItem { get; set; }
    }

    public class AxisX
    {
        private readonly ObservableCollection<TickPoint> _tickPoints = new ObservableCollection<TickPoint>();

        public ObservableCollection<TickPoint> TickPoints
        {
            get { return _tickPoints; }
        }
    }

    /// <summary>A tick of an axis and the label written under it.</summary>
    public class TickPoint
    {
        public string Label { get; set; }
    }

    /// <summary>The element that draws one line of a line series.</summary>
    public class Line : Control
    {
    }
}
