/*
 * Provides a UserControl that MEF exports under the contract name AccountSnapshotHeader, creating
 * a new instance for each import.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [Export("AccountSnapshotHeader", typeof (UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AccountSnapshotHeader : UserControl
    {
        public AccountSnapshotHeader()
        {
            InitializeComponent();
        }
    }
}
