/*
 * Applies the history view model's custom date range when executed with the date-range RadMenu. On
 * success it publishes a click notification for the history view and collapses the menu so the
 * picker closes.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Services;
using Telerik.Windows.Controls;
using System;
using System.Windows.Automation.Peers;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class CustomDateRangeFilterCommand : BaseCommand, IDisposable
    {
        private IHistoryViewModel _viewModel;

        public CustomDateRangeFilterCommand(IHistoryViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // Any parameter that isn't a RadMenu is ignored.
            if (parameter != null && parameter is RadMenu)
            {
                // When the view model returns false, nothing is published and the menu stays open.
                if (_viewModel.ApplyCustomDateRangeFilter())
                {
                    RadMenu dateRangeMenu = parameter as RadMenu;
                    var omnitureSubject = new OmnitureSubject
                    {
                        SourceViewname = "HistoryView",
                        Event = OmnitureEvent.OnClick,
                        Source = OmnitureSource.DateRangeFilter,
                        TargetAction = "Custom date search"
                    };
                    MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
                    // Collapsing goes through an automation peer on the menu's first item
                    // container; the container can be null if it hasn't been generated, and that
                    // case is skipped.
                    var item = dateRangeMenu.ItemContainerGenerator.ContainerFromIndex(0) as RadMenuItem;
                    if (item != null)
                    {
                        var automationPeer = new RadMenuItemAutomationPeer(item);
                        automationPeer.Collapse();
                    }
                }
            }
        }

        /// <summary>
        /// Only releases the view model reference.
        /// </summary>
        public void Dispose()
        {
            if (_viewModel != null)
            {
                _viewModel = null;
            }
        }
    }
}
