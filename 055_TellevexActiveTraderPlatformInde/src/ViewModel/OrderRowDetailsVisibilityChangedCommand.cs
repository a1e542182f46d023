/*
 * Keeps a grid row's details area in step with its data, showing the details when the row's
 * OrderStatusItemData is expanded and collapsing them otherwise.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Telerik.Windows.Controls.GridView;

    [Export(typeof(IRowDetailsVisibilityChangedCommand))]
    public class OrderRowDetailsVisibilityChangedCommand : BaseCommand, IRowDetailsVisibilityChangedCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Always enabled, since the command relies on no injected service.
            return true;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be a GridViewRow whose DataContext is an OrderStatusItemData.
            GridViewRow row = (GridViewRow)parameter;
            OrderStatusItemData status = (OrderStatusItemData)row.DataContext;

            if (status.AreOrderDetailsExpanded)
            {
                row.DetailsVisibility = Visibility.Visible;
            }
            else
            {
                row.DetailsVisibility = Visibility.Collapsed;
            }
        }
    }
}
