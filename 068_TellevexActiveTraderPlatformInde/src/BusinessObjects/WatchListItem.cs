/*
 * Validating, observable model of one symbol line in a watch list, carrying what the user recorded
 * about a holding. It also carries two identifiers: one ties the line to its list and one to
 * itself. Most setters raise a change notification named after the property. A copy constructor
 * lets callers work on a duplicate of an existing line.
 */
using Tellevex.Kali.Common.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class WatchListItem : ValidatingObservableObject
    {
        private string _symbol;
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                _symbol = value;
                RaisePropertyChanged("Symbol");
            }
        }

        private double _quantity;
        public double Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }

        private double _purchasePrice;
        public double PurchasePrice
        {
            get { return _purchasePrice; }
            set
            {
                _purchasePrice = value;
                RaisePropertyChanged("PurchasePrice");
            }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                RaisePropertyChanged("Notes");
            }
        }

        /// <summary>
        /// When items come from the list response, this holds the parent watch list's id.
        /// SymbolSequenceId holds the item's own id, and the service sorts items on it.
        /// </summary>
        private string _sequenceID;
        public string SequenceId
        {
            get { return _sequenceID; }
            set
            {
                _sequenceID = value;
            }
        }

        private string _symbolSequenceID;
        public string SymbolSequenceId
        {
            get { return _symbolSequenceID; }
            set
            {
                _symbolSequenceID = value;
                RaisePropertyChanged("SymbolSequenceId");
            }
        }

        public WatchListItem()
        {
            
        }

        /// <summary>
        /// Copies the six values through the public setters, so the new item raises its change
        /// notifications while it is being constructed. Passing null throws a
        /// NullReferenceException on the first read.
        /// </summary>
        public WatchListItem(WatchListItem item)
        {
            Symbol = item.Symbol;
            Quantity = item.Quantity;
            PurchasePrice = item.PurchasePrice;
            Notes = item.Notes;
            SequenceId = item.SequenceId;
            SymbolSequenceId = item.SymbolSequenceId;
        }
    }
}
