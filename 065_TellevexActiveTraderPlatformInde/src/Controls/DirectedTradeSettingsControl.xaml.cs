/*
 * Settings view exported to MEF under a named contract as a UserControl, with a new instance per
 * import. The container injects the view model through the constructor, and it becomes the binding
 * context.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  [Export("DirectedTradeSettingsControl", typeof (UserControl))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public partial class DirectedTradeSettingsControl : UserControl, IView
  {
    [ImportingConstructor]
    public DirectedTradeSettingsControl(DirectedTradeSettingsViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }

    /// <summary>
    /// Implements IView by naming cbColorSchemes, declared in the XAML, as the element to focus
    /// first.
    /// </summary>
    public Control StartupFocusElement
    {
      get { return cbColorSchemes; }
    }
  }
}
