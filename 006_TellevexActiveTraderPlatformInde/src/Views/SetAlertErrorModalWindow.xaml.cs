/*
 * Modal dialog that reports why setting an alert failed. The caller assigns ErrorType, and its
 * setter stores the value in the dependency property and then makes the single matching message
 * element visible. DataContext is the window itself, so its XAML can bind to IconType and
 * ErrorType. Cancel ends the dialog with a false result.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Used to show an error when setting an alert fails.
    /// </summary>
    public partial class SetAlertErrorModalWindow : ATModalWindow
    {

        #region Public fields

        /// <summary>
        /// Registered with the enum's default value and no change callback. Because of this, a
        /// message is revealed only when the value is assigned through the ErrorType property, not
        /// through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty ErrorTypeProperty =
            DependencyProperty.Register("ErrorType", typeof (AlertErrorType), typeof (SetAlertErrorModalWindow),
                                        new PropertyMetadata(default(AlertErrorType)));

        #endregion Public fields

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAlertErrorModalWindow"/> class.
        /// </summary>
        /// <param name="iconType">Type of the icon.</param>
        public SetAlertErrorModalWindow(MessageIconType iconType = MessageIconType.NoIcon)
        {
            InitializeComponent();
            DataContext = this;
            // IconType has a private setter, so the icon is fixed when the window is constructed
            // and defaults to NoIcon.
            IconType = iconType;
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Gets the type of icon we will be displaying with the window.
        /// </summary>
        /// <value>The type of the icon.</value>
        public MessageIconType IconType { get; private set; }

        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Called when [cancel button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Reports false as the dialog result when the user cancels.
            DialogResult = false;
        }

        /// <summary>
        /// Sets the error state, by showing the error message that
        /// matches the ErrorType for this alert error window.
        /// </summary>
        private void SetErrorState()
        {
            // Each case only sets one message to Visible and nothing hides the others, so
            // assigning a second ErrorType leaves the earlier message showing too. A value not
            // listed here changes nothing.
            switch (ErrorType)
            {
                case AlertErrorType.INVALID_SYMBOL:
                    MsgInvalidSymbol.Visibility = Visibility.Visible;
                    break;

                case AlertErrorType.INVALID_ALERT_TYPE:
                    MsgInvalidDAlertType.Visibility = Visibility.Visible;
                    break;

                case AlertErrorType.INVALID_DOLLAR_AMOUNT:
                    MsgInvalidDollarAmount.Visibility = Visibility.Visible;
                    break;

                case AlertErrorType.INVALID_OPTIONS:
                    MsgInvalidOptions.Visibility = Visibility.Visible;
                    break;

                case AlertErrorType.INVALID_PERCENTAGE:
                    MsgInvalidPercentage.Visibility = Visibility.Visible;
                    break;

                case AlertErrorType.INVALID_INT_SYMBOL:
                    MsgInvalidIntSymbol.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the type of the error, this will be used to show
        /// the relevant error message.
        /// </summary>
        /// <value>The type of the error.</value>
        public AlertErrorType ErrorType
        {
            get { return (AlertErrorType)GetValue(ErrorTypeProperty); }
            set
            {
                // The value is stored before SetErrorState runs because the switch reads it back
                // through the getter.
                SetValue(ErrorTypeProperty, value);
                SetErrorState();
            }
        }

        #endregion Private methods
    }
}
