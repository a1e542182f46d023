/*
 * A modal dialog exported by contract name as an ATModalWindow, with a new instance for each
 * import; its edit and update handlers end it through DialogResult, false for edit and true for
 * update.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("TaxLotsQuantityValidateView", typeof(ATModalWindow))]
    public partial class TaxLotsQuantityValidateView : ATModalWindow
    {
        [ImportingConstructor]
        public TaxLotsQuantityValidateView()
        {
            InitializeComponent();
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            // False tells the caller the user chose to edit.
            DialogResult = false;
        }

        private void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            // True tells the caller the user chose to update.
            DialogResult = true;
        }
    }
}
