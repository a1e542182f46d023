namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;

    /// <summary>
    /// An ObservableObject that keeps one validation message per property and reports them to WPF
    /// bindings through IDataErrorInfo: SetError records a message, ClearError removes it,
    /// HasErrors tells whether any remain.
    /// </summary>
    public abstract class ValidatingObservableObject : ObservableObject, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// Set by view models whose messages come only from SetError/ClearError, which is the
        /// only way this class records them.
        /// </summary>
        protected bool UseExplicitValidation { get; set; }

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        /// <summary>All current messages, one per line.</summary>
        public string Error
        {
            get { return string.Join(System.Environment.NewLine, _errors.Values.ToArray()); }
        }

        public string this[string propertyName]
        {
            get
            {
                string error;
                return propertyName != null && _errors.TryGetValue(propertyName, out error) ? error : null;
            }
        }

        protected void SetError(string propertyName, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                ClearError(propertyName);
                return;
            }

            _errors[propertyName] = error;
            RaisePropertyChanged("HasErrors");
        }

        protected void ClearError(string propertyName)
        {
            if (_errors.Remove(propertyName))
            {
                RaisePropertyChanged("HasErrors");
            }
        }

        /// <summary>
        /// Removes every message and raises each property that had one, so its binding shows it
        /// cleared.
        /// </summary>
        public void ClearAllErrors()
        {
            if (_errors.Count == 0)
            {
                return;
            }

            string[] propertyNames = _errors.Keys.ToArray();
            _errors.Clear();
            foreach (string propertyName in propertyNames)
            {
                RaisePropertyChanged(propertyName);
            }
            RaisePropertyChanged("HasErrors");
        }

        /// <summary>
        /// Re-raises each property that has a message, so its IDataErrorInfo binding reads it again.
        /// </summary>
        public void Validate()
        {
            foreach (string propertyName in _errors.Keys.ToArray())
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property later, on the UI thread.
        /// </summary>
        public void PostPropertyChanged(string propertyName)
        {
            UISync.Post(() => RaisePropertyChanged(propertyName));
        }
    }
}
