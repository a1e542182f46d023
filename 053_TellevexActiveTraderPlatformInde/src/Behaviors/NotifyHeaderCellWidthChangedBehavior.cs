/*
 * Forwards a Telerik grid header cell's size changes to the ATRadGridView that owns it, passing
 * the cell and its old and new widths so the grid can raise its own width-changed notification.
 * Cells in any other kind of grid are ignored.
 */
using System.Windows;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls.GridView;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// MEF exports this under a string contract, and NonShared gives each importer its own
    /// instance, since a behavior attaches to one cell at a time.
    /// </summary>
    [Export("NotifyHeaderCellWidthChangedBehavior", typeof(Behavior))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotifyHeaderCellWidthChangedBehavior : Behavior<GridViewHeaderCell>
    {
        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (AssociatedObject.ParentRow != null && AssociatedObject.ParentRow.GridViewDataControl is ATRadGridView)
            {
                ATRadGridView gridView = AssociatedObject.ParentRow.GridViewDataControl as ATRadGridView;
                if (gridView != null)
                {
                    gridView.OnRaiseHeaderCellWidthChanged(AssociatedObject, e.PreviousSize.Width, e.NewSize.Width);
                }
            }
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.SizeChanged -= OnSizeChanged;
        }

    }
}
