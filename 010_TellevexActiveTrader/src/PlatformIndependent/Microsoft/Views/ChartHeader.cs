/*
 * Provides the chart header view to MEF as a UserControl under the "ChartHeader" contract,
 * creating a new instance per import, and reports its symbol combo box as the first control to
 * focus.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("ChartHeader", typeof(UserControl))]

    public partial class ChartHeader : Abstractions.IView
    {
        #region Construction

        public ChartHeader()
        {
            // Builds the markup-defined controls, so SymbolComboBox is set before
            // StartupFocusElement reads it.
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public Control StartupFocusElement
        {
            get { return SymbolComboBox; }
        }

        #endregion
    }
}
