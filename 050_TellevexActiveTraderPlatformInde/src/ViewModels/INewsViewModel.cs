using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The News tool's view model (NewsViewModel) as NewsView holds it: the open news bands and
    /// the busy flag while the first data arrives.
    /// </summary>
    public interface INewsViewModel : IViewModel, IActivate, INotifyPropertyChanged
    {
        ObservableCollection<NewsBand> Bands { get; set; }

        bool IsBusy { get; set; }
    }
}
