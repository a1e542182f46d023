/*
 * Holds an expiration date with its selection state, its expiration type and an expanded flag.
 * Date, IsSelected and Type raise PropertyChanged only when their value actually changes.
 */
using System;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ExpirationData : ObservableObject
    {
        // member data
        private bool _isSelected;
        private DateTime _date;
        private ExpirationType _type;
        /// <summary>
        /// New items start expanded. The parameterless constructor leaves the date at
        /// DateTime.MinValue, unselected, with the ExpirationType value zero.
        /// </summary>
        private bool _isExpanded = true;

        public ExpirationData()
        {
        }

        /// <summary>
        /// Values are assigned through the property setters, so the same change checks and
        /// notifications apply here too.
        /// </summary>
        public ExpirationData(DateTime date, bool selected = false, ExpirationType type = ExpirationType.Regular)
        {
            Date = date;
            IsSelected = selected;
            Type = type;
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    RaisePropertyChanged("Date");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public ExpirationType Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged("Type");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            // Unlike the other properties, a change here is stored without raising
            // PropertyChanged, so bindings are not told of it.
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                }
            }
        }
    }
}
