/*
 * Lets grid handlers treat column events alike: arguments of type GridViewColumnEventArgs or
 * ColumnWidthChangedEventArgs count as column events, and both give up their affected column.
 */
using System;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class EventArgsExtensions
    {
        public static bool IsColumnEvent(this EventArgs eventArgs)
        {
            var gridArgs = eventArgs as GridViewColumnEventArgs;
            var widthArgs = eventArgs as ColumnWidthChangedEventArgs;
            return (gridArgs != null) || (widthArgs != null);
        }

        /// <summary>
        /// Checks GridViewColumnEventArgs first, then the width-change arguments; any other type,
        /// including null, yields null.
        /// </summary>
        public static GridViewColumn GetColumn(this EventArgs eventArgs)
        {
            var gridArgs = eventArgs as GridViewColumnEventArgs;
            if (gridArgs != null)
            {
                return gridArgs.Column;
            }

            var widthArgs = eventArgs as ColumnWidthChangedEventArgs;
            if (widthArgs != null)
            {
                return widthArgs.Column;
            }

            return null;
        }
    }
}
