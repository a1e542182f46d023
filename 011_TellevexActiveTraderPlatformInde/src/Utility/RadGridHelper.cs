using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Controls;
using System.Windows;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class RadGridHelper
    {
        /// <summary>
        /// Returns true only when the current element sits in a cell of the last row found. Focus
        /// moves to nextElement only in that case, and only when it is not null. The caller can use
        /// the result to skip the grid's default key handling.
        /// </summary>
        public static bool EscapeGridToElement(this RadGridView grid, Control currentElement, Control nextElement)
        {
            if (grid != null)
            {
                // gets the rows of the grid
                var rows = grid.ChildrenOfType<GridViewRow>();

                if (currentElement != null)
                {
                    // this would be the cell of the current element
                    var cell = currentElement.Parent.ParentOfType<GridViewCell>();

                    // gets the last row of the grid
                    GridViewRow lastRow = rows.LastOrDefault();

                    // Rows come from the visual tree, so the last of them stands for the grid's
                    // last row. Searching for the cell starts at the element's parent.
                    if (cell != null && lastRow != null)
                    {
                        // whether the cell of the edit element belongs to the last row of the grid
                        bool isCurrentElementPartOfGrid = ((GridViewRowItem)lastRow).Cells.Contains(cell);

                        if (nextElement != null)
                        {
                            // if the element is part of the grid then evade the default behavior
                            if (isCurrentElementPartOfGrid)
                            {
                                CommitEdit(grid);
                                nextElement.Focus();
                            }

                        }
                        return isCurrentElementPartOfGrid;

                    }
                }
            }
            return false;
        }

        private static void CommitEdit(RadGridView grid)
        {
        }
    }
}
