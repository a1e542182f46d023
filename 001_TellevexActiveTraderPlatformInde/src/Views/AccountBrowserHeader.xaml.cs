namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Tellevex.Kali.Common.PAL;

    /// <summary>
    /// The view for the account browser header.
    /// </summary>
    [Export("AccountBrowserHeader", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "This is a universal WPF naming convention")]
    public partial class AccountBrowserHeader 
        : UserControl
    {
        #region Public Constructors

        /// <summary>
        /// Creates an instance of AccountBrowserHeader.
        /// </summary>
        public AccountBrowserHeader()
        {
            this.InitializeComponent();

            // DataContextChanged hooks the menu's root item when a view model arrives. Loaded and
            // Unloaded then re-hook and unhook it as the control enters and leaves the visual
            // tree.
            this.DataContextChanged += this.OnAccountBrowserHeaderDataContextChanged;
            this.LayoutUpdated += this.OnAccountBrowserHeaderLayoutUpdated;
            this.SizeChanged += this.OnAccountBrowserHeaderSizeChanged;
            this.Unloaded += this.OnAccountBrowserHeaderUnloaded;
            this.Loaded += this.OnAccountBrowserHeaderLoaded;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the loading event of the Account Browser header user control.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">Instance of RoutedEventArgs.</param>
        private void OnAccountBrowserHeaderLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a repeated Loaded from attaching the handler twice. Removing a
            // handler that was never attached does nothing.
            if (this._viewModel != null && this._viewModel.AccountBrowserMenuItems != null && this._viewModel.AccountBrowserMenuItems.RootItem != null)
            {
                this._viewModel.AccountBrowserMenuItems.RootItem.PropertyChanged -= this.OnRootItemPropertyChanged;
                this._viewModel.AccountBrowserMenuItems.RootItem.PropertyChanged += this.OnRootItemPropertyChanged;
            }
        }

        /// <summary>
        /// Handles the updation of the account browser header user control.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">Instance of EventArgs.</param>
        private void OnAccountBrowserHeaderLayoutUpdated(object sender, EventArgs e)
        {
            // double.MinValue means the widths have not been measured yet. They are recorded once,
            // on the first layout pass, and then the handler detaches. Later width changes of the
            // picker or spacer are not picked up.
            if (this._totalReservedWidth.Equals(double.MinValue))
            {
                this._totalReservedWidth = this.ViewList.ActualWidth + this.HeaderSpacer.ActualWidth;
                this.LayoutUpdated -= this.OnAccountBrowserHeaderLayoutUpdated;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event on the AccountBrowserHeader.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Instance of SizeChangedEventArgs.</param>
        private void OnAccountBrowserHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width affects the menu cap, so height-only changes are ignored.
            if (e.NewSize.Width.Equals(e.PreviousSize.Width))
            {
                return;
            }

            this.ResizeAccountBrowserMenu(e.NewSize.Width);
        }

        /// <summary>
        /// Handles the PropertyChanged event on the root menu item.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">Instance of PropertyChangedEventArgs.</param>
        private void OnRootItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Text":
                    // A new root caption can change how much room the menu wants, so the cap is
                    // applied again against the current width.
                    this.ResizeAccountBrowserMenu(this.ActualWidth);
                    break;
            }
        }
        
        /// <summary>
        /// DataContext changed event handler for the Account Browser Header user control.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private void OnAccountBrowserHeaderDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not an AccountBrowserViewModel, including null, is ignored.
            // The previous view model stays hooked in that case.
            var viewModel = e.NewValue as AccountBrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Detach from the old root item before swapping, so it no longer calls into this
            // control.
            if (this._viewModel != null && this._viewModel.AccountBrowserMenuItems != null && this._viewModel.AccountBrowserMenuItems.RootItem != null)
            {
                this._viewModel.AccountBrowserMenuItems.RootItem.PropertyChanged -= this.OnRootItemPropertyChanged;
            }

            this._viewModel = viewModel;

            // The new view model must already have menu items with a root item. Otherwise this
            // line throws.
            this._viewModel.AccountBrowserMenuItems.RootItem.PropertyChanged += this.OnRootItemPropertyChanged;
        }

        /// <summary>
        /// Handles the Unloaded event on the user control.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Instance of RoutedEventArgs.</param>
        private void OnAccountBrowserHeaderUnloaded(
            object sender,
            RoutedEventArgs e)
        {
            // Unhooked here; Loaded re-attaches if the control is shown again.
            if (this._viewModel == null || this._viewModel.AccountBrowserMenuItems == null || this._viewModel.AccountBrowserMenuItems.RootItem == null)
            {
                return;
            }

            this._viewModel.AccountBrowserMenuItems.RootItem.PropertyChanged -= this.OnRootItemPropertyChanged;
        }

        /// <summary>
        /// Resizes account browser menu so that the width doesn't exceed the width left over in its container.
        /// </summary>
        /// <param name="totalWidth">Width of the container, used to resize the account browser menu. </param>
        private void ResizeAccountBrowserMenu(double totalWidth)
        {
            // For example, a 600 wide header with a 120 wide picker and a 30 wide spacer leaves
            // 450 for the menu. Before the widths are measured, the reserved width is still
            // double.MinValue. The subtraction then gives a huge value, so the menu is effectively
            // uncapped.
            var leftOverWidth = totalWidth - this._totalReservedWidth;

            // MaxWidth rejects negative values, so a header narrower than the reserved width
            // leaves the previous cap in place.
            if (leftOverWidth < 0)
            {
                return;
            }

            this.AccountBrowserMenu.MaxWidth = leftOverWidth;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The reference to view model.
        /// </summary>
        private IAccountBrowserViewModel _viewModel;

        /// <summary>
        /// The total width of the components to which the available width is to be shared.
        /// </summary>
        private double _totalReservedWidth = double.MinValue;

        #endregion
    }
}
