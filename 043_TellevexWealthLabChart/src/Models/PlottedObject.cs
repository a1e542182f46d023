/*
 * Abstract base for anything drawn on a chart pane. It defines rendering of a bar range, reporting
 * each bar's high and low values and hit testing, and it holds the host and pane. Tooltips are off
 * by default.
 */
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class PlottedObject
    {
        public abstract void Render(int startBar, int endBar, ChartPane pane);

        public virtual ChartPane Pane { get; internal set; }

        public IChartHost ChartHost { get; set; }

        public virtual int FirstValidBar { get { return 0; } }

        public virtual int LastValidBar { get { return -1; } }

        public abstract double GetHighestValue(int bar);
        public abstract double GetLowestValue(int bar);

        public virtual bool HasToolTip { get { return false; } }

        public virtual ChartToolTip GetToolTip()
        {
            return null;
        }

        public abstract bool IsMouseOver(double x, double y, int bar);
    }
}
