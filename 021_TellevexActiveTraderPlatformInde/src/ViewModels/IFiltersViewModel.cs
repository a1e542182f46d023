namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    ///     IFiltersViewModel
    /// </summary>
    public interface IFiltersViewModel : IViewModel, IActivate, INotifyPropertyChanged
    {
        /// <summary>
        ///     Gets or sets ActiveItem.
        /// </summary>
        IFiltersItemViewModel ActiveItem { get; set; }

        /// <summary>
        ///     Gets Items.
        /// </summary>
        ReadOnlyCollection<IFiltersItemViewModel> Items { get; }
    }
}
