using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Views
{
    [Export("Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Views.LoginView", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoginView : ATModalWindow
    {
        /// <summary>
        /// Created by MEF with a new instance per import, so each sign-in gets its own window and
        /// view model.
        /// </summary>
        [ImportingConstructor]
        public LoginView(LoginViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;

            // The PIN is handed to the view model as it is typed (a PasswordBox has no bindable
            // Password), and the view model's DialogResult closes the window, as in
            // SettingsContainerView.
            txtPassword.PasswordChanged += (o, e) => viewModel.CustomerPin = txtPassword.Password;
            viewModel.PropertyChanged += (o, e) =>
            {
                if ("DialogResult".Equals(e.PropertyName))
                {
                    Dispatcher.Invoke(new Action(() => DialogResult = viewModel.DialogResult));
                }
            };

            // Initialize default keyboard focus.
            Loaded += (o, e) =>
            {
                // Focus is set on Loaded because controls cannot take focus before the window is
                // shown. A remembered, non-blank ID skips straight to the password.
                if (viewModel.RememberMe && !string.IsNullOrWhiteSpace(viewModel.CustomerID))
                {
                    txtPassword.Focus();
                }
                else
                {
                    userNameTextBox.Focus();
                }       
            };
        }
    }
}
