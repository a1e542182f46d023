namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// An entry of an ATShuttleBox (column chooser): a selectable item that may group children.
    /// </summary>
    public interface IShuttleBoxItem : INotifyPropertyChanged
    {
        bool IsSelected { get; set; }

        bool IsEnabled { get; }

        string Text { get; }

        bool HasChildren { get; }

        ObservableCollection<IShuttleBoxItem> Children { get; }
    }
}
