/*
 * Generic event data holding an old and a new value, both fixed at construction and read-only
 * afterwards; neither is checked, so null or equal values are accepted.
 */
using System;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        #region Constructors

        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        #endregion

        #region Properties

        #region Public Properties

        public T OldValue
        {
            get { return this._oldValue; }
        }
        
        public T NewValue
        {
            get { return this._newValue; }
        }

        #endregion

        #endregion

        #region Fields

        private readonly T _oldValue;
        private readonly T _newValue;
        #endregion
    }
}
