#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

#endregion Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    /// <summary>
    /// Mock modal dialog for balance alert scenarios.
    /// </summary>
    /// <remarks>
    /// Test facility outcome dialog. For instance, boolean dialogs that ask a yes/no questions.
    /// Uses BalanceAlertsDialog UI.
    /// </remarks>
    public partial class BalanceAlertsDialog : ATModalWindow
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of the <i>BalanceAlertsDialog</i> class.
        /// </summary>
        public BalanceAlertsDialog()
        {
            // Loads the XAML, which wires the OK and Cancel buttons to the two handlers below by
            // name. Renaming either handler breaks the XAML build.
            InitializeComponent();

        }//end:BalanceAlertsDialog

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// OnOKButtonClick sets the dialog result to true, which closes the dialog.
        /// </summary>
        /// <param name="sender">Instance of the object that is sending the event</param>
        /// <param name="e">Arguments wrapped in a <i>RoutedEventArgs</i> object.</param>
        void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true to the caller. Assigning DialogResult only closes the window
            // when it was opened with ShowDialog.
            this.DialogResult = true;

        }//end:OnOKButtonClick

        /// <summary>
        /// OnCancelButtonClick sets the dialog result to false, which closes the dialog.
        /// </summary>
        /// <param name="sender">Instance of the object that is sending the event</param>
        /// <param name="e">Arguments wrapped in a <i>RoutedEventArgs</i> object.</param>
        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false to the caller, the same result the caller gets if the
            // window is closed without either button.
            this.DialogResult = false;

        }//end:OnCancelButtonClick

        #endregion Private Methods
    }
}
