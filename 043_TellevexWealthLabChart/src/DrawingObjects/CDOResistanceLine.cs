/*
 * A horizontal line that keeps all of CDOHorizontalLine's behaviour; only the type differs.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.UserControls;
    using System;

    public class CDOResistanceLine : CDOHorizontalLine
    {
        public CDOResistanceLine(ChartPane pane, DateTime startPointTime, double startPointValue) : base(pane, startPointTime, startPointValue)
        {
        }
    }
}
