/*
 * Once loaded, puts the shortcut settings view into one of three visual states chosen by the
 * preset type of its DTShortcutSettings data context.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class DirectedTradeShortcutSettingsControl
  {
    public DirectedTradeShortcutSettingsControl()
    {
      InitializeComponent();
      this.Loaded += this.OnDirectedTradeShortcutSettingsControlLoaded;
    }

    private void OnDirectedTradeShortcutSettingsControlLoaded(object sender, RoutedEventArgs e)
    {
      // The context is read only at Loaded. Later changes to it, or to SelectedPresetType, do not
      // change the state, and a context of another type is ignored.
      var viewModel = this.DataContext as DTShortcutSettings;
      if (viewModel != null)
      {
        // Any other value, including null, matches no case and leaves the current state unchanged.
        switch (viewModel.SelectedPresetType)
        {
          case "":
            VisualStateManager.GoToState(this, "NewShortcut", true);
            break;
          case "D":
            VisualStateManager.GoToState(this, "PresetShortcut", true);
            break;
          case "C":
            VisualStateManager.GoToState(this, "CustomShortcut", true);
            break;
        }
      }
    }
  }
}
