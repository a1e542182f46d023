/*
 * Defines what a quote view binds to: the symbol and conflation level to request, and commands for
 * go, hard-to-borrow, news, prospectus and adding or removing fields. It also exposes the quote
 * data as a single item, a list and a Quote. The rest covers news headlines, the shown field
 * collection, a pool of fields that can be added with a selected field, and a 30-day yield
 * visibility flag.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IQuoteViewModel
    {
        string DisplaySymbol { get; set; }
        ConflationLevel ConflationLevel { get; set; }

        ICommand GoCommand { get; }
        ICommand HardToBorrowCommand { get; }
        ICommand NewsCommand { get; }
        ICommand ProspectusCommand { get; }
        ICommand AddFieldCommand { get; }
        ICommand RemoveFieldCommand { get; }

        QuoteItem QuoteItem { get; }
        List<QuoteItem> QuoteItemList { get; }

        Quote Quote { get; }

        ReadOnlyObservableCollection<NewsHeadLine> NewsHeadlines { get; set; }

        Collections.LiquidQuoteOrderedCollection QuoteFields { get; set; }
        ObservableCollection<QuoteField> FieldsToAdd { get; }
        QuoteField SelectedField { get; set; }

        bool Is30DayYieldVisible { get; }
    }
}
