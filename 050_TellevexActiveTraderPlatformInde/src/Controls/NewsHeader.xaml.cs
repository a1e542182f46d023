/*
 * A user control exported through MEF, with a new instance for each import, whose
 * StartupFocusElement returns the QuickSearchTextBox declared in its XAML so the host can focus
 * the quick search box first.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The News tool's header (NewsViewControlProperties.HeaderContractName): the quick search box.
    /// </summary>
    [Export("NewsHeader", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class NewsHeader : UserControl, IView
    {
        public NewsHeader()
        {
            InitializeComponent();
        }

        public Control StartupFocusElement
        {
            get { return QuickSearchTextBox; }
        }
    }
}
