using System;
using System.Linq;
using System.Threading.Tasks;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Models;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLabChart
{
    /// <summary>
    /// The point-and-figure x axis as the chart prepares it (Chart.UpdatePnFBars): the columns are
    /// handed to a PnFXAxis as wide as the plot area and the visible date range is set.
    /// </summary>
    public class PnFAxisTests
    {
        /// <summary>
        /// Six columns of two weeks each, from Monday 4 December 2023; the third one opens 2024.
        /// </summary>
        private static PnFBars Columns()
        {
            var columns = new PnFBars(1, 3);
            var start = new DateTime(2023, 12, 4);
            for (int column = 0; column < 6; column++)
            {
                var direction = column % 2 == 0 ? PnFDirection.Up : PnFDirection.Down;
                columns.Add(new PnFBar(14, 10, start, start.AddDays(11), direction, 4));
                start = start.AddDays(14);
            }
            return columns;
        }

        private static PnFXAxis Axis(double width)
        {
            var columns = Columns();
            var axis = new PnFXAxis { PnFBars = columns, Width = width };
            axis.SetMinMax(columns[0].StartDate, columns[5].EndDate);
            return axis;
        }

        [Fact]
        public void ColumnsShareThePlotAreaAndTheNewYearIsLabelled()
        {
            var axis = Axis(120);

            Assert.Equal(0, axis.AxisMinBarIndex);
            Assert.Equal(5, axis.AxisMaxBarIndex);
            Assert.Equal(20, axis.BarWidth);
            Assert.Equal(new[] { 10.0, 30, 50, 70, 90, 110 }, Enumerable.Range(0, 6).Select(column => axis.ConvertToX(column)).ToArray());
            Assert.Equal(1, axis.ConvertToBar(25));
            Assert.Equal(5, axis.ConvertToBar(119.9));
            Assert.Equal(-1, axis.ConvertToBar(120));
            Assert.Equal(axis.PnFBars[2].EndDate, axis.ConvertToDateTime(45));

            var labels = new PnFXAxisLabelCalculator();
            Assert.Equal(new[] { 50.0 }, axis.CalculateTicks(labels).ToArray());
            Assert.Equal(new[] { "2024" }, labels.YearLabels.ToArray());
            Assert.Equal(new[] { 20.0, 40, 60, 80, 100 }, axis.CalculateTicks(new PnFVerticalLineCalculator()).ToArray());
        }

        [Fact]
        public void ColumnsNeverNarrowerThanEightPixelsKeepTheNewestInView()
        {
            // 40 pixels for six columns would give 6.7 pixels each: at 8 pixels five fit, so the
            // oldest column scrolls out and the range starts at the second one.
            var axis = Axis(40);

            Assert.Equal(8, axis.BarWidth);
            Assert.Equal(1, axis.AxisMinBarIndex);
            Assert.Equal(5, axis.AxisMaxBarIndex);
            Assert.Equal(axis.PnFBars[1].StartDate, axis.Minimum);
            Assert.Equal(4, axis.ConvertToX(1));
            Assert.Equal(0, axis.ConvertToBar(-1));

            var labels = new PnFXAxisLabelCalculator();
            Assert.Equal(new[] { 12.0 }, axis.CalculateTicks(labels).ToArray());
            Assert.Equal(new[] { "2024" }, labels.YearLabels.ToArray());
        }

        [Fact]
        public void AWidthAboveThirtyPixelsIsCappedAndTheColumnsStartAtTheLeft()
        {
            // Three columns on 300 pixels would be 100 pixels wide; capped at 30, ten slots fit,
            // so all six columns show from the left edge, and the empty area right of the last
            // one belongs to no column (but reads as its date).
            var columns = Columns();
            var axis = new PnFXAxis { PnFBars = columns, Width = 300 };
            axis.SetMinMax(columns[3].StartDate, columns[5].EndDate);

            Assert.Equal(30, axis.BarWidth);
            Assert.Equal(0, axis.AxisMinBarIndex);
            Assert.Equal(15, axis.ConvertToX(0));
            Assert.Equal(5, axis.ConvertToBar(170));
            Assert.Equal(-1, axis.ConvertToBar(181));
            Assert.Equal(columns[5].EndDate, axis.ConvertToDateTime(250));
        }

        [Fact]
        public void ADateReadBeforeTheRangeIsSetReturnsInsteadOfHanging()
        {
            // The chart hands over the columns and the width before SetMinMax; until then no
            // column has a width, and reading the date at the left edge must still return.
            var read = Task.Run(() =>
            {
                var axis = new PnFXAxis { PnFBars = Columns(), Width = 120 };
                return axis.ConvertToDateTime(0);
            });

            Assert.True(read.Wait(TimeSpan.FromSeconds(5)), "ConvertToDateTime did not return");
            Assert.Equal(DateTime.MinValue, read.Result);
        }
    }
}
