namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// The interface for the ViewModels / DataContexts for the account browser view and the 
    /// account browser header control.
    /// </summary>
    public interface IAccountBrowserViewModel 
            : INotifyPropertyChanged, IViewModel, IActivate
    {
        /// <summary>
        /// Gets or sets the ContextViewModel object.
        /// </summary>
        IContextViewModel ContextViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected account.
        /// </summary>
        Account SelectedAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the list of view names and corresponding views.
        /// </summary>
        List<ViewsData> ViewList
        {
            // A plain List raises no change notifications, so adding or removing views is not seen
            // by bindings.
            get;
        }

        /// <summary>
        /// Gets or sets the selected view from the drop down.
        /// </summary>
        ViewsData SelectedView
        {
            // Expected to be one of the entries in ViewList.
            get;
            set;
        }

        /// <summary>
        /// Gets Account Browser Menu Items.
        /// </summary>
        AccountBrowserMenuItems AccountBrowserMenuItems
        {
            // The header assumes this and its root item are non-null once the view model becomes
            // its DataContext. It resizes the menu whenever the root item reports a Text change.
            get;
        }

        /// <summary>
        /// Gets ViewNameListVisibility.
        /// </summary>
        Visibility ViewNameListVisibility 
        { 
            get; 
        }

        /// <summary>
        /// Gets or sets the selected account group.
        /// </summary>
        AccountGroup SelectedAccountGroup
        {
            get;
            set;
        }
    }
}
