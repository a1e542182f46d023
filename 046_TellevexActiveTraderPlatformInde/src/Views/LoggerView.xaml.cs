/*
 * Presents the logging settings dialog as an MEF export under the contract name "LoggerView". It
 * binds the injected view model as the data context and passes the view model's DialogResult on to
 * the view's own DialogResult.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for LoggerView.xaml
    /// </summary>
    [Export("LoggerView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoggerView
    {
        [ImportingConstructor]
        public LoggerView(LoggerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            DisablePlatformOptions();
            viewModel.PropertyChanged += (s, e) =>
                                        {
                                            // Only DialogResult changes are handled here. A null
                                            // result is not passed on, so only CloseCommand, which
                                            // sets true, reaches the view.
                                            if (!e.PropertyName.Equals("DialogResult"))
                                                return;
                                            if (viewModel.DialogResult != null) 
                                                DialogResult = viewModel.DialogResult.Value;
                                        };
        }

        private void DisablePlatformOptions()
        {
        }
    }
}
