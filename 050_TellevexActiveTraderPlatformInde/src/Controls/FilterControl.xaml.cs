/*
 * Code-behind for a modal window that MEF exports under the contract name "FilterControl" as an
 * ATModalWindow. NonShared means each import gets a new instance.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel.Composition;
     
    /// <summary> 
    /// A simple tabbed modal popup to filter news by Time/Provider/NewsType/Sector.
    /// </summary>
    [Export("FilterControl", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FilterControl : ATModalWindow
    {
        public FilterControl()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent, so it overrides any SizeToContent set in the
            // XAML and keeps the window at its set size.
            this.SizeToContent = SizeToContent.Manual;
        }
    }
}
