/*
 * Code-behind for the trade condition control that only loads its XAML markup. It keeps no state
 * and handles no events, so whatever the control shows comes from the markup and its bindings.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Trade Condition Control. XAML Markup Here, All The Logic Resides In The Associated View Model.
    /// </summary>
    public partial class TradeConditionControl
    {


        #region Constructors And Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TradeConditionControl"/> class.
        /// </summary>
        public TradeConditionControl()
        {
            // InitializeComponent loads the compiled markup and builds the visual tree; without
            // this call the control would have no content.
            this.InitializeComponent();
        }

        #endregion


    }
}
