/*
 * Describes a column by an ID and a width, as a shuttle box item that raises property-change
 * notifications.
 */
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    public interface IHistoryColumnInfo : IShuttleBoxItem, INotifyPropertyChanged
    {
        string ColumnID { get; set; }
        int ColumnWidth { get; set; }
    }
}
