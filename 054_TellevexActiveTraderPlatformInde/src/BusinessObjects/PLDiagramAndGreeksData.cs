using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The P&amp;L chart and the greeks of one chain row, as OptionChainService reads them from
    /// OptionChainPLChartDataEndpoint; InitializePlotPoints marks the maximum, minimum and
    /// break-even points the drawer raises and writes its summary strings.
    /// </summary>
    public class PLDiagramAndGreeksData
    {
        public PLDiagramAndGreeksData()
        {
            DataPoints = new List<PLDiagramDataPoint>();
        }

        public List<string> Contracts { get; set; }

        public List<string> BuyRatio { get; set; }

        public List<PLDiagramDataPoint> DataPoints { get; set; }

        public List<PLDiagramDataPoint> PointsOfInterest { get; set; }

        public double Delta { get; set; }

        public double Gamma { get; set; }

        public double Theta { get; set; }

        public double Vega { get; set; }

        public double Rho { get; set; }

        public string BidAskStrategy { get; set; }

        public OptionStrategy CurrentStrategy { get; set; }

        public string CallPut { get; set; }

        public string MaxProfitString { get; set; }

        public string MaxLossString { get; set; }

        public string BreakEvenString { get; set; }

        public void InitializePlotPoints()
        {
            MaxProfitString = string.Empty;
            MaxLossString = string.Empty;
            BreakEvenString = string.Empty;
            if (DataPoints == null || DataPoints.Count == 0)
            {
                return;
            }

            foreach (var point in DataPoints)
            {
                point.IsMax = point.IsMin = point.IsBreakeven = false;
            }

            var max = DataPoints[0];
            var min = DataPoints[0];
            var breakEvens = new List<double>();
            for (int i = 0; i < DataPoints.Count; i++)
            {
                var point = DataPoints[i];
                if (point.Y > max.Y) max = point;
                if (point.Y < min.Y) min = point;
                if (i == 0) continue;

                var previous = DataPoints[i - 1];
                if (point.Y == 0 && previous.Y != 0)
                {
                    point.IsBreakeven = true;
                    breakEvens.Add(point.X);
                }
                else if ((point.Y > 0 && previous.Y < 0) || (point.Y < 0 && previous.Y > 0))
                {
                    // Linear interpolation between the two points around the sign change; the
                    // point nearer to zero is the one the drawer raises.
                    var x = previous.X - previous.Y * (point.X - previous.X) / (point.Y - previous.Y);
                    breakEvens.Add(x);
                    (Math.Abs(point.Y) < Math.Abs(previous.Y) ? point : previous).IsBreakeven = true;
                }
            }
            max.IsMax = true;
            min.IsMin = true;

            var culture = CultureInfo.CurrentCulture;
            MaxProfitString = max.Y.ToString("C", culture);
            MaxLossString = min.Y.ToString("C", culture);
            BreakEvenString = string.Join(", ", breakEvens.Select(x => x.ToString("0.00", culture)).ToArray());
        }
    }

    /// <summary>
    /// One (price, profit/loss) point of the P&amp;L chart. Points compare by price, so a sorted
    /// list follows the price axis, and are equal when both values are.
    /// </summary>
    public class PLDiagramDataPoint : IComparable<PLDiagramDataPoint>
    {
        public PLDiagramDataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public bool IsMax { get; set; }

        public bool IsMin { get; set; }

        public bool IsBreakeven { get; set; }

        public int CompareTo(PLDiagramDataPoint other)
        {
            return other == null ? 1 : X.CompareTo(other.X);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PLDiagramDataPoint;
            return other != null && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }
}
