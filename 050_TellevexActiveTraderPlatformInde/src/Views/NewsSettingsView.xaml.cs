/*
 * A settings view exported through MEF, with a new instance for each import, that shows the news
 * settings view model it receives at construction.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// The "News" pane of the settings dialog: the news providers to show.
    /// </summary>
    [Export("NewsSettingsView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class NewsSettingsView : UserControl, IView
    {
        /// <summary>
        /// The view model is set as DataContext after InitializeComponent, so the XAML bindings
        /// resolve against it.
        /// </summary>
        [ImportingConstructor]
        public NewsSettingsView(NewsSettingsViewModel newsSettingsViewModel)
        {
            InitializeComponent();
            DataContext = newsSettingsViewModel;
        }

        /// <summary>
        /// Startup focus goes to the view itself rather than to any child control.
        /// </summary>
        public Control StartupFocusElement { get { return this; } }
    }
}
