using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The account list, one account by number, a filtered view of the accounts and the account
    /// groups, as AccountService answers them.
    /// </summary>
    public interface IAccountService :
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>,
        IService<AccountFilterRequest, ResponseWrapper<ICollectionView>>,
        IService<string, ResponseWrapper<Account>>,
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>
    {
    }
}
