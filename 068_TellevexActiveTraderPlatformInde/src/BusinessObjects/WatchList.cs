/*
 * Observable model of a named watch list. Setting SequenceId or Name raises a property-change
 * notification carrying the property's name. Equality and hashing depend on SequenceId alone, so
 * two instances with the same id count as the same list in collections and lookups.
 */
using System;
using Tellevex.Kali.Common.PAL;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class WatchList : ObservableObject
    {
        private string _sequenceId;
        public string SequenceId 
        { 
            get { return _sequenceId; } 
            set 
            { 
                _sequenceId = value; 
                RaisePropertyChanged("SequenceId");
            } 
        }

        private string _name;
        public string Name 
        { 
            get { return _name; } 
            set 
            { 
                _name = value; 
                RaisePropertyChanged("Name"); 
            } 
        }
        
        private ObservableCollection<WatchListItem> _watchListItems;
        public ObservableCollection<WatchListItem> WatchListItems 
        {
            get
            {
                return _watchListItems;
            }
            set
            {
                // Assigning the same collection instance again raises no notification, while the
                // other two setters notify on every assignment.
                if (_watchListItems != value)
                {
                    _watchListItems = value;
                    RaisePropertyChanged("WatchListItems");
                }
            }
        }

        /// <summary>
        /// Two WatchList objects are equal exactly when their SequenceId strings are equal,
        /// compared ordinally. Any other kind of object is compared through base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is WatchList)
            {
                WatchList w = obj as WatchList;
                return SequenceId.Equals(w.SequenceId);
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return SequenceId.GetHashCode();
        }
            
    }
}
