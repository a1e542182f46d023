using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Told by FiltersItemViewModel when the custom scans filter is chosen but the user has none.
    /// </summary>
    [Export("CustomScansUnavailableView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CustomScansUnavailableView : ATModalWindow
    {
        public CustomScansUnavailableView()
        {
            InitializeComponent();
        }
    }
}
