/*
 * Builds point-and-figure columns from closing prices and offers a compressed one-step-back form
 * and a date-to-column lookup. GeneratePnFBars walks the closes from startBar to endBar and
 * extends the current column while prices move its way or stay inside the reversal threshold. Once
 * the threshold is crossed it closes that column and opens one in the other direction. Box bounds
 * snap to multiples of boxSize through the helper methods; a new down column tops out one box
 * below the previous High, and a new up column starts one box above the previous Low.
 * GenerateOneStepBackPnFBars merges single-box columns with their neighbours when the reversal
 * size is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab
{
    public class PnFBars : List<PnFBar>
    {
        private double _boxSize;
        private int _reversalBoxes;

        public PnFBars(double boxSize, int reversalBoxes, PriceField priceField = PriceField.Close)
        {
            this._boxSize = boxSize;
            this._reversalBoxes = reversalBoxes;
        }

        public double BoxSize
        {
            get { return _boxSize; }
            private set { _boxSize = value; }
        }

        public int ReversalBoxes
        {
            get { return _reversalBoxes; }
            private set { _reversalBoxes = value; }
        }
        
        /// <summary>
        /// Returns null for a non-positive box size or reversal count, null or empty bars, or a
        /// range outside 0..CountActual-1 or with startBar after endBar. When startBar equals
        /// endBar the loop is skipped and one up column is returned. Trace with boxSize 1 and
        /// reversalBoxes 3: a first close of 10.4 gives low 10, high 11 and reversal price 7.
        /// </summary>
        public static PnFBars GeneratePnFBars(Bars bars, int startBar, int endBar, double boxSize, int reversalBoxes, PriceField priceField = PriceField.Close)
        {
            if (boxSize <= 0 || reversalBoxes <= 0 || bars == null || bars.CountActual == 0 || startBar < 0 ||
                startBar > endBar || endBar >= bars.CountActual)
            {
                return null;
            }
            var pnfBars = new PnFBars(boxSize,reversalBoxes,priceField);
            PnFDirection direction = PnFDirection.Up;
            DateTime pnfStartDate = bars.Date[startBar];
            DateTime pnfEndDate = pnfStartDate;
            double barLow = bars.Close[startBar];
            double barHigh = barLow;
            double low = barLow - barLow % boxSize;
            double high = low + boxSize;
            double reversalPrice = CalculateUpTrendReversalPrice(high, boxSize, reversalBoxes);
            for (int i = startBar + 1; i <= endBar; i++)
            {
                var barClose = bars.Close[i];
                var barDate = bars.Date[i];
                if (direction == PnFDirection.Up)
                {
                    // Continuing the trace, a close of 12.3 moves the box top to 13 and the
                    // reversal price to 13 - 1*4 = 9.
                    if (barClose > barHigh)
                    {
                        pnfEndDate = barDate;
                        barHigh = barClose;
                        reversalPrice = CalculateUpTrendReversalPrice(UpTrendBoxHighPrice(barHigh, boxSize), boxSize, reversalBoxes);
                    }
                    else if (barClose <= barHigh && barClose > reversalPrice)
                    {
                        pnfEndDate = barDate;
                        if (barClose < barLow)
                        {
                            barLow = barClose;
                        }
                    }
                    else
                    {
                        // Reached when the close is at or below the reversal price, e.g. 8.9
                        // against 9. The up column closes with low 10 and high 13, so 3 boxes. The
                        // down column starts at 8.9 with low rounded up to 9, high 13 - 1 = 12 and
                        // reversal price 9 + 3 = 12.
                        UpdateHighLowForUpTrend(boxSize, pnfBars, barLow, barHigh, out low,out high);
                        //Save the last up bar, and create a first down bar.
                        var boxCount = CalculateBoxCount(high, low, boxSize);
                        pnfBars.Add(new PnFBar(high, low, barHigh, barLow, pnfStartDate, pnfEndDate, direction, boxCount) { BoxUpCount = boxCount});
                        direction = PnFDirection.Down;
                        pnfStartDate = pnfEndDate = bars.Date[i];
                        barHigh = barLow = barClose;
                        low = DownTrendBoxLowPrice(barLow, boxSize);
                        high = pnfBars.Last().High - boxSize;
                        reversalPrice = CalculateDownTrendReversalPrice(low, boxSize, reversalBoxes);
                    }
                }
                else
                {
                    // In a down column a close at or above the reversal price reverses; with low 9
                    // and 3 boxes, a close of 12 starts a new up column.
                    if (barClose < barLow)
                    {
                        pnfEndDate = barDate;
                        barLow = barClose;
                        reversalPrice = CalculateDownTrendReversalPrice(DownTrendBoxLowPrice(barLow, boxSize), boxSize, reversalBoxes);
                    }
                    else if (barClose >= barLow && barClose < reversalPrice)
                    {
                        pnfEndDate = barDate;
                        if (barClose > barHigh)
                        {
                            barHigh = barClose;
                        }
                    }
                    else
                    {
                        // A down column is opened only after an up column has been added, so
                        // pnfBars.Last() always exists here.
                        UpdateHighLowForDownTrend(boxSize, pnfBars, barLow, out low, out high);
                        pnfBars.Add(new PnFBar(high, low, barHigh, barLow, pnfStartDate, pnfEndDate, direction,
                                               CalculateBoxCount(high, low, boxSize)));
                        direction = PnFDirection.Up;
                        pnfStartDate = pnfEndDate = barDate;
                        barHigh = barLow = barClose;
                        low = pnfBars.Last().Low + boxSize;
                        high = UpTrendBoxHighPrice(barHigh, boxSize);
                        reversalPrice = CalculateUpTrendReversalPrice(high, boxSize, reversalBoxes);
                    }
                }
            }
            // Closes the column still open at endBar; only this last column takes BoxUpCount from
            // its direction, and down columns added in the loop keep 0.
            if (direction == PnFDirection.Up)
            {
                UpdateHighLowForUpTrend(boxSize, pnfBars, barLow, barHigh, out low, out high);
            }
            else
            {
                UpdateHighLowForDownTrend(boxSize, pnfBars, barLow, out low, out high);
            }
            var boxCountFinal = CalculateBoxCount(high, low, boxSize);
            pnfBars.Add(new PnFBar(high, low, barHigh, barLow, pnfStartDate, pnfEndDate, direction, boxCountFinal));
            //Set the up boxcount as part of the data. This might not be the exact # of up boxes in the case of 1 step back PnF bars
            pnfBars.Last().BoxUpCount = (direction == PnFDirection.Up) ? boxCountFinal : 0; 
            return pnfBars;
        }

        private static void UpdateHighLowForDownTrend(double boxSize, PnFBars pnfBars, double barLow, out double low, out double high)
        {
            low = DownTrendBoxLowPrice(barLow, boxSize);
            high = pnfBars.Last().High - boxSize;
        }

        /// <summary>
        /// The first column's low is barLow floored to the grid (10.4 with box 1 gives 10); later
        /// up columns start one box above the previous column's Low.
        /// </summary>
        private static void UpdateHighLowForUpTrend(double boxSize, PnFBars pnfBars, double barLow, double barHigh,
                                                    out double low, out double high)
        {
            var lastPnfBar = pnfBars.LastOrDefault();
            if (lastPnfBar == null)
            {
                low = barLow - barLow % boxSize;
            }
            else
            {
                low = lastPnfBar.Low + boxSize;
            }
            high = UpTrendBoxHighPrice(barHigh, boxSize);
        }

        /// <summary>
        /// Equals the bottom of the box holding barHigh minus reversalBoxes boxes: high 13, box 1
        /// and 3 boxes give 9.
        /// </summary>
        private static double CalculateUpTrendReversalPrice(double high, double boxSize, double reversalBoxes)
        {
            return high - boxSize * (reversalBoxes + 1);
        }

        private static double CalculateDownTrendReversalPrice(double low, double boxSize, double reversalBoxes)
        {
            return low + boxSize * reversalBoxes;
        }

        /// <summary>
        /// Always moves to the next grid line above, even when barHigh sits on one: with box 1,
        /// both 12.3 and 12 give 13.
        /// </summary>
        private static double UpTrendBoxHighPrice(double barHigh, double boxSize)
        {
            return barHigh - barHigh % boxSize + boxSize;
        }

        /// <summary>
        /// Rounds up to the grid unless the value is already on it: 8.9 gives 9, and 9 stays 9.
        /// </summary>
        private static double DownTrendBoxLowPrice(double barLow, double boxSize)
        {
            return (barLow % boxSize == 0) ? barLow : barLow - barLow % boxSize + boxSize;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 boxes count as
        /// 2; high 13, low 10 and box 1 give 3.
        /// </summary>
        private static int CalculateBoxCount(double high, double low, double boxSize)
        {
            //Making sure boxCount is at least one.
            var boxCount = Convert.ToInt32((high - low) / boxSize);
            if(boxCount < 1)
            {
                boxCount = 1;
            }
            return boxCount;
        }

        //One step back P&F chart is a "compressed" P&F chart for long datasets. 
        //When a regular P&F has a reversal box == 1, multiple boxes of changing directions will
        //show along the x-axis. In one step back P&F chart, each two adjacent P&F bars with a reversal box == 1 
        //would be combined into one P&F bar. Therefore, the x-axis can be shown in 
        //a compressed manner in this chart. 
        //This function takes a PnFBars object and returns a one step back copy.
        public static PnFBars GenerateOneStepBackPnFBars(PnFBars pnfBars)
        {
            // Returns the same instance, not a copy, when the reversal size is not 1 or there are
            // fewer than two columns.
            if (pnfBars == null) return null;
            if (pnfBars._reversalBoxes != 1 || pnfBars.Count < 2) return pnfBars;
            var oneStepBackPnF = new PnFBars(pnfBars.BoxSize,pnfBars.ReversalBoxes);
            var lastBarIsCombined = false;
            // Trace with box counts 1,3,2,1,4: columns 0 and 1 merge into 4 boxes, column 2 is
            // kept, and columns 3 and 4 merge and set lastBarIsCombined, which gives three
            // columns. The j++ below skips each merged second column.
            for (int j = 0; j < pnfBars.Count - 1; j++)
            {
                var first = pnfBars[j];
                var second = pnfBars[j + 1];
                if (first.BoxCount == 1) //If a box only has one P&F bar, combine it with the next.
                {
                    if (j + 1 == pnfBars.Count - 1) lastBarIsCombined = true;
                    var high = Math.Max(first.High, second.High);
                    var low = Math.Min(first.Low, second.Low);
                    var barHigh = Math.Max(first.BarHigh, second.BarHigh);
                    var barLow = Math.Min(first.BarLow, second.BarLow);
                    var startDate = first.StartDate;
                    var endDate = second.EndDate;
                    var boxCount = first.BoxCount + second.BoxCount;
                    var boxUpCount = (first.PnFDirection == PnFDirection.Up) ? first.BoxUpCount : second.BoxUpCount;
                    oneStepBackPnF.Add(new PnFBar(high, low, barHigh, barLow, startDate, endDate,
                                                  PnFDirection.UpAndDown, boxCount) {BoxUpCount = boxUpCount});
                    j++;
                }
                else
                {
                    // Kept columns are added by reference, so both collections share those PnFBar
                    // objects.
                    oneStepBackPnF.Add(first);
                }
            }
            if (!lastBarIsCombined) oneStepBackPnF.Add(pnfBars[pnfBars.Count - 1]);
            return oneStepBackPnF;
        }

        /// <summary>
        /// Linear scan that returns the first column whose StartDate..EndDate range includes date.
        /// With exactMatch true, a date strictly between one column's end and the next column's
        /// start gives the left or right index, as returnLeftBar chooses. Any other date gives -1.
        /// </summary>
        public int IndexOf(DateTime date,bool exactMatch = false, bool returnLeftBar = true)
        {
            var barsCount = Count;
            for (int i = 0; i < barsCount; i++)
            {
                var pnfBar = this[i];
                if (date >= pnfBar.StartDate && date <= pnfBar.EndDate) //date is in middle of a bar.
                {
                    return i;
                }
                if (exactMatch)
                {
                    if (i < barsCount - 1 && date > pnfBar.EndDate && date < this[i + 1].StartDate)
                    {
                        //returnLeftBar == true, date is between two P&F bars, return the left index. else otherwise.
                        return returnLeftBar ? i : i + 1;
                    }
                }
            }
            return -1;
        }
    }
}
