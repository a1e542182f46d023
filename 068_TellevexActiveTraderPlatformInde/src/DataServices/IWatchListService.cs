/*
 * Defines watch-list operation kinds and a service contract that joins two request/response
 * shapes: a WatchListRequest answered with a Boolean wrapper, and any object answered with a
 * read-only observable collection of watch lists.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using Tellevex.ActiveTrader;
using Tellevex.Kali.Common;
using Tellevex.ActiveTrader.PlatformIndependent;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants; 


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices {
    /// <summary>
    /// Update aliases Edit, so both share the value 1 and a switch cannot have separate cases for
    /// them.
    /// </summary>
    public enum WatchListOperationType {
        Add,
        Edit,
        Delete,
        // The name callers use for the member above.
        Update = Edit
    };

    public interface IWatchListService: IService<WatchListRequest, ResponseWrapper<Boolean>>, IService<Object, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<WatchList>>>
    {
        /// <summary>
        /// Typed as plain EventHandler, so its signature carries no details of what changed.
        /// </summary>
        event EventHandler WatchListsChangedEvent;
    }
}
