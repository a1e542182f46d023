/*
 * Exports the set-alert user control as a non-shared MEF part, so every import gets a new view.
 * The container supplies the ISetAlertViewModel, which the view uses directly as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Set Alert view used to set alerts by category.
    /// </summary>
    [Export("SetAlertView", typeof (UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SetAlertView
    {
        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAlertView" /> class.
        /// </summary>
        /// <param name="setAlertViewModel">The set alert view model.</param>
        [ImportingConstructor]
        public SetAlertView(ISetAlertViewModel setAlertViewModel)
        {
            InitializeComponent();            
            // The view keeps no reference to the model other than this DataContext.
            DataContext = setAlertViewModel;
        }

        #endregion Public methods
    }
}
