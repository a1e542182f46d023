using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Contract under which the find-positions view model is exported and imported through MEF.
    /// </summary>
    public partial interface IFindPosInAccountsViewModel : IViewModel
    {
    }
}
