using System.ComponentModel;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// View model that checks its input with validation rules and shows the broken ones to the
    /// view through <see cref="IDataErrorInfo"/>.
    /// </summary>
    public abstract class ViewModelValidationBase : ViewModelBase, IDataErrorInfo
    {
        private readonly ValidationHandler.ValidationHandler _validationHandler = new ValidationHandler.ValidationHandler();

        /// <summary>
        /// Gets the handler that records which rules are broken, per property.
        /// </summary>
        public ValidationHandler.ValidationHandler ValidationHandler
        {
            get { return _validationHandler; }
        }

        /// <summary>
        /// Gets the message of the broken rule for the property, or null when it is valid.
        /// </summary>
        /// <param name="columnName">property name</param>
        public string this[string columnName]
        {
            get { return ValidationHandler.GetError(columnName); }
        }

        /// <summary>
        /// Gets the messages of all broken rules, one a line, or null when every rule holds.
        /// </summary>
        public string Error
        {
            get { return ValidationHandler.GetErrors(); }
        }
    }
}
