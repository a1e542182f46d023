/*
 * Opens the stored full-plots address with Process.Start, and does nothing when FullPlotsUrl is
 * null. The address is expected to have been set earlier by FormatFullPlotsURLCommand.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Diagnostics;
using System.Security.Permissions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class LaunchFullPlotsWindowCommand : BaseCommand
    {
        IOptionChainViewModel _viewModel;

        public LaunchFullPlotsWindowCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel != null;
        }

        /// <summary>
        /// The link demand requires each immediate caller to hold unmanaged-code permission under
        /// code access security.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public override void Execute(object parameter)
        {
            if (_viewModel.FullPlotsUrl != null)
                Process.Start(new ProcessStartInfo(_viewModel.FullPlotsUrl.ToString()));
        }
    }
}
