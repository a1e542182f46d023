namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Tellevex.Kali.Common.PAL;

    /// <summary>
    /// The view for the accounts and watchlists.
    /// </summary>
    [Export("AccountBrowserView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "This is a universal WPF naming convention")]
    public partial class AccountBrowserView 
        : UserControl
    {
        #region Public Constructors

        /// <summary>
        /// Creates an instance of the Account Browser control.
        /// </summary>
        /// <param name="viewModel">Instance of IAccountBrowserViewModel.</param>
        [ImportingConstructor]
        public AccountBrowserView(IAccountBrowserViewModel viewModel)
        {
            this.InitializeComponent();
            // Kept so Loaded can restore the DataContext after Unloaded has cleared it.
            this.vm = viewModel;
            this.DataContext = viewModel;
            this.Loaded += this.OnViewLoaded;
            this.Unloaded += this.OnAccountBrowserUnloaded;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The reference to view model.
        /// </summary>
        private IAccountBrowserViewModel vm;

        #endregion

        #region Event Handlers
        
        /// <summary>
        /// Handles the Unloaded event on the user control.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Instance of RoutedEventArgs.</param>
        private void OnAccountBrowserUnloaded(
            object sender,
            RoutedEventArgs e)
        {
            // Clearing the DataContext releases the view model from this control's bindings and
            // from children that inherit it. The view model itself is still held in vm.
            this.vm.PropertyChanged -= this.OnDataContextPropertyChange;
            this.DataContext = null;
        }

        /// <summary>
        /// Handles the Loaded event of the user control.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Instance of RoutedEventArgs.</param>
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // Must be set before SetParentTitle, which reads the title from the DataContext.
            this.DataContext = this.vm;
            // Done on Loaded because the hosting window is searched for upward from this control.
            this.SetParentTitle();
            (this.DataContext as IAccountBrowserViewModel).PropertyChanged += 
                this.OnDataContextPropertyChange;
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        private void CloseView()
        {
            // After Unloaded the DataContext is null, so there is no subscription left to remove
            // here.
            if (this.DataContext != null)
            {
                (this.DataContext as IAccountBrowserViewModel).PropertyChanged -=
                    this.OnDataContextPropertyChange;
            }
            // After this, a later Loaded no longer restores the DataContext, the title or the
            // subscription.
            this.Loaded -= this.OnViewLoaded;
        }

        /// <summary>
        /// Handles when the Data Context of the control changes the update
        /// the tool name.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private void OnDataContextPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ToolsInUseName":
                    this.SetParentTitle();
                    break;
                case "NeedViewAction":
                    // Deactivation is only honoured when the sender is the concrete
                    // AccountBrowserViewModel. Other implementations of the interface are ignored
                    // here.
                    var model = sender as AccountBrowserViewModel;
                    if (model != null && model.NeedViewAction == ViewAction.DeactivateView)
                    {
                        this.CloseView();
                    }

                    break;
            }   
        }

        /// <summary>
        /// Sets the parent title to the current view model title.
        /// </summary>
        private void SetParentTitle()
        {
            // The DataContext must be an IAccountBrowserViewModel here; a null or other
            // DataContext makes this line throw.
            string toolsInUseName = ((IAccountBrowserViewModel)this.DataContext).ToolsInUseName;
            ATWindow parentWindow = this.FindParent<ATWindow>();

            // A blank name leaves the current title. Without a hosting ATWindow nothing changes.
            if (!string.IsNullOrWhiteSpace(toolsInUseName) && parentWindow != null)
            {
                parentWindow.Title = toolsInUseName;
                // The floating window has its own title and is only kept in step while the window
                // is floating.
                if (parentWindow.FloatingWindow != null
                    && parentWindow.IsFloating)
                {
                    parentWindow.FloatingWindow.Title = toolsInUseName;
                }

            }
        }

        #endregion
    }
}
