/*
 * Holds one x position in one of three forms: bar index, absolute x or date. Each internal
 * constructor sets Type and only its matching property, leaving the other two at their defaults,
 * so readers must check Type first.
 */
using System;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
    public class XCoordinate
    {
        internal XCoordinate(int bar)
        {
            this.Type = XCoordinateType.Bar;
            this.Bar = bar;
        }

        internal XCoordinate(double x)
        {
            this.X = x;
            this.Type = XCoordinateType.Absolute;
        }

        internal XCoordinate(DateTime date)
        {
            this.Date = date;
            this.Type = XCoordinateType.Date;
        }

        public XCoordinateType Type { get; private set; }

        public double X { get; private set; }

        public int Bar { get; private set; }

        public DateTime Date { get; private set; }
    }
}
