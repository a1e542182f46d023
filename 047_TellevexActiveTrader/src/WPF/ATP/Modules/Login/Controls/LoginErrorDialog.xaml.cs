/*
 * Modal login-failure dialog that shows one message out of several, picked by a LoginErrorType.
 * The type lives in a dependency property whose default is INVALID_LOGIN. Assigning it through the
 * ErrorType property stores it and then calls SetErrorState, which makes the matching message
 * element visible and sets the window title. The typed constructor runs the default constructor
 * first, so InitializeComponent has created those elements before the state is applied.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Controls;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Controls
{
    /// <summary>
    /// Interaction logic for LoginErrorDialog.xaml
    /// </summary>
    public partial class LoginErrorDialog : MessageWindow
    {
        public enum LoginErrorType
        {
            INVALID_LOGIN,
            INVALID_CERTIFICATE,
            INVALID_VERSION,
            NOT_ENTITLED,
            OPERATING_SYSTEM,
            CONFIGURATION_ERROR,
            UNABLE_TO_CONNECT,
            PIN_LOCKED,
            PIN_LOCKED_NO_SQA
        };

        /// <summary>
        /// Only the ErrorType setter calls SetErrorState, so a value written straight to this
        /// dependency property leaves the shown message and title as they were.
        /// </summary>
        public static readonly DependencyProperty ErrorTypeProperty
            = DependencyProperty.Register( "ErrorType", typeof ( LoginErrorType ), typeof ( LoginErrorDialog ),
                                           new PropertyMetadata( LoginErrorType.INVALID_LOGIN ) );

        public LoginErrorDialog()
        {
            InitializeComponent();

            // Focus goes to the OK button once the window has loaded and its content exists.
            Loaded += ( o, e ) => { btnOK.Focus(); };
        }

        public LoginErrorDialog( LoginErrorType loginErrorType )
            : this()
        {
            ErrorType = loginErrorType;
        }

        public LoginErrorType ErrorType
        {
            get { return ( LoginErrorType )GetValue( ErrorTypeProperty ); }
            set
            {
                SetValue( ErrorTypeProperty, value );
                SetErrorState();
            }
        }

        private void SetErrorState()
        {
            // Each case turns one message element visible and sets the title, and none hides
            // another element. Both PIN_LOCKED variants share the title "Account Locked" but show
            // different messages.
            switch ( ErrorType )
            {
                case LoginErrorType.INVALID_CERTIFICATE:
                    MsgInvalidCertificate.Visibility = Visibility.Visible;
                    Title = "Invalid Certificate";
                    break;

                case LoginErrorType.INVALID_VERSION:
                    MsgInvalidVersion.Visibility = Visibility.Visible;
                    Title = "Invalid Version";
                    break;

                case LoginErrorType.NOT_ENTITLED:
                    MsgNotEntitled.Visibility = Visibility.Visible;
                    Title = "Not Entitled";
                    break;

                case LoginErrorType.UNABLE_TO_CONNECT:
                    MsgUnableToConnect.Visibility = Visibility.Visible;
                    Title = "Unable to Connect";
                    break;

                case LoginErrorType.PIN_LOCKED:
                    MsgPinLocked.Visibility = Visibility.Visible;
                    Title = "Account Locked";
                    break;
                case LoginErrorType.PIN_LOCKED_NO_SQA:
                    MsgPinLockedNoSQA.Visibility = Visibility.Visible;
                    Title = "Account Locked";
                    break;
                case LoginErrorType.OPERATING_SYSTEM:
                    MsgOperatingSystem.Visibility = Visibility.Visible;
                    Title = "Operating System";
                    break;

                case LoginErrorType.CONFIGURATION_ERROR:
                    MsgConfiguration.Visibility = Visibility.Visible;
                    Title = "Configuration";
                    break;

                // Any value not listed above, such as a number cast to the enum, falls here and
                // shows the invalid-login message.
                case LoginErrorType.INVALID_LOGIN:
                default:
                    MsgInvalidLogin.Visibility = Visibility.Visible;
                    Title = "Invalid Login";
                    break;
            }
        }
    }
}
