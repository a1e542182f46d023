using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Exported user control that displays the available custom watchlist settings (save as, etc.)
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("WatchlistSettingsControl", typeof(UserControl))]
    public partial class WatchlistSettingsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WatchlistSettingsControl"/> class.
        /// Its data context is set to our view model in the constructor; this must be injected through
        /// its import constructor.
        /// </summary>
        /// <param name="viewModel">View model that is assigned as this control's data context</param>
        [ImportingConstructor]       
        public WatchlistSettingsControl(WatchlistSettingsViewModel viewModel)
        {
            // InitializeComponent runs first so the named RadMenu exists before its bindings are
            // resolved against the new data context.
            InitializeComponent();
            // NonShared creation gives every import its own control, each bound to the view model
            // supplied by the importing constructor.
            DataContext = viewModel;
        }
    }
}
