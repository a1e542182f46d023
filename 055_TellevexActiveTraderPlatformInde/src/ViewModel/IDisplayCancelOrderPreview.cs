using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// The cancel-order preview window CancelOrderViewModel opens modally with itself as DataContext.
    /// </summary>
    public interface IDisplayCancelOrderPreview
    {
        object DataContext { get; set; }

        event EventHandler Closed;

        void ShowDialog();

        void Close();
    }
}
