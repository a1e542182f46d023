/*
 * A horizontal line that keeps all of CDOHorizontalLine's behaviour; only the type differs.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.UserControls;
    using System;

    public class CDOSupportLine : CDOHorizontalLine
    {
        public CDOSupportLine(ChartPane pane, DateTime startPointTime, double value) : base(pane, startPointTime, value)
        {
        }
    }
}
