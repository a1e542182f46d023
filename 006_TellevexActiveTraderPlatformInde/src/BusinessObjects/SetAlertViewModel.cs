/*
 * Declares the kinds of alert input error and the contract a set-alert view binds to. The contract
 * covers the quote for the symbol, the chosen alert type, the threshold and moving-average inputs,
 * three type/value confirmation slots, and commands to update options, set the alert, clear inputs
 * and open alert management.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// No explicit values are given, so members number from 0 in declaration order (INVALID_SYMBOL
    /// = 0 through INVALID_INT_SYMBOL = 5), and reordering them changes any numeric value already
    /// stored or compared.
    /// </summary>
    public enum AlertErrorType
    {
        INVALID_SYMBOL,
        INVALID_ALERT_TYPE,
        INVALID_DOLLAR_AMOUNT,
        INVALID_OPTIONS,
        INVALID_PERCENTAGE,
        INVALID_INT_SYMBOL

    }
}

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface ISetAlertViewModel
    {
        #region Properties

        string DisplaySymbol { get; set; }
        Quote Quote { get; }
        QuoteItem QuoteItem { get; }
        SetAlertHelper.AlertConstant SelectedAlertType { get; set; }

        /// <summary>
        /// get and set visibility of AlertConfirm
        /// </summary>
        Visibility AlertConfirm { get; set; }

        #endregion

        #region Public Commands

        ICommand SetAlertOptionsUpdateCommand { get; }
        ICommand SetAlertCommand { get; }
        ICommand ClearAllCommand { get; }
        ICommand NavigateToManageAlerts { get; }

        #endregion

        #region Parameters for View

        string SymbolConfirm { get; set; }

        #region Set Alert details Control

        /// <summary>
        /// These threshold inputs are strings, so this contract requires no numeric format, and
        /// converting them is up to each implementer.
        /// </summary>
        string RisesAbove { get; set; }
        string FallsBelow { get; set; }
        /// <summary>
        /// Three independent flags, and the contract does not make them exclusive, so any
        /// combination can be set.
        /// </summary>
        bool CrossesTwentyDays { get; set; }
        bool CrossesFiftyDays { get; set; }
        bool CrossesTwoHundredDays { get; set; }
        string PercentIncrease { get; set; }
        string PercentDecrease { get; set; }

        #endregion

        string AlertType1 { get; set; }
        string AlertType2 { get; set; }
        string AlertType3 { get; set; }
        string AlertValue1 { get; set; }
        string AlertValue2 { get; set; }
        string AlertValue3 { get; set; }

        #endregion

        /// <summary>
        /// The event is declared here directly rather than by extending INotifyPropertyChanged, so
        /// a reference of this interface type cannot be passed where INotifyPropertyChanged is
        /// required.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
