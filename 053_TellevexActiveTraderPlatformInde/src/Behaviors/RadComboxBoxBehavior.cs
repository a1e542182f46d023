/*
 * Intercepts the space key on an attached ATComboBox, closing its drop-down and consuming the key
 * press instead. The KeyDown handler is hooked in OnAttached and unhooked in OnDetaching, so it
 * only acts while the behavior is attached.
 */
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
  public class RadComboxBoxBehavior : Behavior< ATComboBox >
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.KeyDown += this.AssociatedObject_KeyDown;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.KeyDown -= this.AssociatedObject_KeyDown;
    }

    private void AssociatedObject_KeyDown( object sender, KeyEventArgs e )
    {
      if ( e.Key == Key.Space )
      {
        //the space key press will toggle the drop down if it is opened
        AssociatedObject.IsDropDownOpen = false;
        // Marking the event handled keeps later KeyDown handlers from acting on the same space
        // press.
        e.Handled = true;
      }
    }
  }
}
