/*
 * Modal window exported as ATModalWindow under the name "SendLogFilesView". Because it is
 * NonShared, each request gets a new window and view model, set as DataContext after
 * InitializeComponent.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.ViewModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.Views
{
    /// <summary>
    /// Interaction logic for SendLogFilesView.xaml
    /// </summary>
    [Export("SendLogFilesView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SendLogFilesView : ATModalWindow
    {
        [ImportingConstructor]
        public SendLogFilesView(SendLogFilesViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
