using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Dialog naming a news band to save as a search; NewsViewModel is its data context.
    /// </summary>
    [Export("SaveNewsSearchView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SaveNewsSearchView : ATModalWindow
    {
        public SaveNewsSearchView()
        {
            InitializeComponent();
        }
    }
}
