/*
 * Observable holder for the fields of one alert subscription confirmation: several strings plus a
 * list of destinations. Every setter stores the value and raises PropertyChanged with the
 * property's name. No setter checks for equality, so assigning the same value still raises a
 * notification. PriceTrigger's constructor builds a trigger from its Value, Type, Symbol and Id.
 * CreatedAt and UpdatedAt are stored as plain text and never parsed here.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;

    using Tellevex.Kali.Common.PAL;

    /// <summary>
    ///   This class represents a high level alert subscription confirmation.
    /// </summary>
    public class AlertSubscriptionConfirmation : ObservableObject
    {
        private string _resultCode;

        private string _code;

        private string _id;

        private string _symbol;

        private string _type;

        private string _value;

        private string _createdAt;

        private string _updatedAt;

        private List<string> _destinations;

        /// <summary>
        /// Starting with an empty list lets readers enumerate Destinations without a null check,
        /// unless a caller later assigns null.
        /// </summary>
        public AlertSubscriptionConfirmation()
        {
            this._destinations = new List<string>();
        }

        public string ResultCode
        {
            get
            {
                return this._resultCode;
            }

            set
            {
                this._resultCode = value;
                this.RaisePropertyChanged("ResultCode");
            }
        }

        public string Code
        {
            get
            {
                return this._code;
            }

            set
            {
                this._code = value;
                this.RaisePropertyChanged("Code");
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }

            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public string Symbol
        {
            get
            {
                return this._symbol;
            }

            set
            {
                this._symbol = value;
                this.RaisePropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// The text here is looked up as a key in PriceTrigger's code map, for example "gt" or
        /// "lt_perc".
        /// </summary>
        public string Type
        {
            get
            {
                return this._type;
            }

            set
            {
                this._type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Kept as text. PriceTrigger parses it into a double, and any text that fails to parse
        /// becomes 0.
        /// </summary>
        public string Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
                this.RaisePropertyChanged("Value");
            }
        }

        public string CreatedAt
        {
            get
            {
                return this._createdAt;
            }

            set
            {
                this._createdAt = value;
                this.RaisePropertyChanged("CreatedAt");
            }
        }

        public string UpdatedAt
        {
            get
            {
                return this._updatedAt;
            }

            set
            {
                this._updatedAt = value;
                this.RaisePropertyChanged("UpdatedAt");
            }
        }

        public List<string> Destinations
        {
            get
            {
                return this._destinations;
            }

            // A notification fires only when the whole list is replaced. Adding or removing items
            // on the existing list raises nothing.
            set
            {
                this._destinations = value;
                this.RaisePropertyChanged("Destinations");
            }
        }
    }
}
