/*
 * Changes a RadGridView's sort cycle so that a column never ends up sorted descending. A request
 * for descending becomes ascending if the column was unsorted, and clears the sort otherwise. The
 * Sorting handler is hooked on attach and removed on detach.
 */
using System.Windows.Interactivity;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
  public class RadGridViewSortBehavior : Behavior< RadGridView >
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.Sorting += this.AssociatedObject_Sorting;
    }

    private void AssociatedObject_Sorting( object sender, GridViewSortingEventArgs e )
    {
      // For example, None to Descending is rewritten as None to Ascending, and Ascending to
      // Descending is rewritten as Ascending to None.
      if ( e.NewSortingState == SortingState.Descending )
      {
        if ( e.OldSortingState == SortingState.None )
        {
          e.NewSortingState = SortingState.Ascending;
        }
        else
        {
          e.NewSortingState = SortingState.None;
        }
      }
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.Sorting -= this.AssociatedObject_Sorting;
    }
  }
}
