using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Dialog picking a saved news search to delete; NewsViewModel is its data context.
    /// </summary>
    [Export("DeleteSavedSearchView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeleteSavedSearchView : ATModalWindow
    {
        public DeleteSavedSearchView()
        {
            InitializeComponent();
        }
    }
}
