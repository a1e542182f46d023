// ReSharper disable CheckNamespace

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
    // ReSharper restore CheckNamespace
{
    /// <summary>
    /// Pairs a content provider with its row and column position. Cells start visible, and all four
    /// members stay publicly settable after construction, so position and visibility can change
    /// later.
    /// </summary>
    public class LiquidQuoteCell
    {
        public LiquidQuoteCell(int rowIndex, int columnIndex, LiquidQuoteCellContentProvider value)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Value = value;
            IsVisible = true;
        }

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public LiquidQuoteCellContentProvider Value { get; set; }
        
        public bool IsVisible { get; set; }
    }
}
