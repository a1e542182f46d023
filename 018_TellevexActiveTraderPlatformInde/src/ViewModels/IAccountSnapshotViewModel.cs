/*
 * Exposes what an account snapshot view binds to: a read-only collection of order statuses, counts
 * of today's trades and open orders, and PropertyChanged notifications when these values change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels {
	public partial interface IAccountSnapshotViewModel : IViewModel, IActivate {
		ReadOnlyObservableCollection<OrderStatus> Orders { get; set; }
		int TodaysTradesCount { get; set; }
		int OpenOrdersCount { get; set; }
		event PropertyChangedEventHandler PropertyChanged;
	}
}
