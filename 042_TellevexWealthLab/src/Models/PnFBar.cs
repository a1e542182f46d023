/*
 * Holds one point-and-figure column built by PnFBars: box-grid bounds High and Low, the actual
 * closing extremes BarHigh and BarLow, a date span, a direction and a box count. All values except
 * BoxUpCount are fixed at construction; BoxUpCount is set afterwards by the generator.
 */
using System;

namespace Tellevex.WealthLab.Models
{
    public class PnFBar
    {
        private int _boxCount;
        private int _boxUpCount;
        private double _barHigh;
        private double _barLow;
        private DateTime _endDate = DateTime.MinValue;
        private double _high;
        private double _low;
        private PnFDirection _pnFDirection;


        private DateTime _startDate = DateTime.MinValue;

        /// <summary>
        /// Leaves High and Low at 0; only the eight-argument overload sets the box-grid bounds, and
        /// that is the overload PnFBars uses.
        /// </summary>
        public PnFBar(double barHigh, double barLow, DateTime startDate, DateTime endDate, PnFDirection pnFDirection, int boxCount)
        {
            this._barHigh = barHigh;
            this._barLow = barLow;
            this._startDate = startDate;
            this._endDate = endDate;
            this._pnFDirection = pnFDirection;
            this._boxCount = boxCount;
        }

        public PnFBar(double high, double low, double barHigh, double barLow, DateTime startDate, DateTime endDate, PnFDirection pnFDirection, int boxCount)
            : this(barHigh, barLow, startDate, endDate, pnFDirection, boxCount)
        {
            this._high = high;
            this._low = low;
        }

        public double High
        {
            get { return this._high; }
            private set { this._high = value; }
        }

        public double Low
        {
            get { return this._low; }
            private set { this._low = value; }
        }

        public double BarHigh
        {
            get { return _barHigh; }
        }

        public double BarLow
        {
            get { return _barLow; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }

        public PnFDirection PnFDirection
        {
            get { return _pnFDirection; }
        }

        public int BoxCount
        {
            get { return _boxCount; }
        }

        /// <summary>
        /// Count of up boxes; stays 0 unless set, as the generator does for up columns and for
        /// merged one-step-back columns.
        /// </summary>
        public int BoxUpCount
        {
            get { return _boxUpCount; }
            set { _boxUpCount = value; }
        }
    }
}
