/*
 * Builds the alerts center view around a view model obtained from ClassFactory, which also becomes
 * the DataContext, and ties the view's lifetime to that model. The constructor subscribes to
 * Loaded and to the model's PropertyChanged. Loaded then turns on automatic horizontal scrolling
 * for ATTAB and only then starts listening to SizeChanged, so width updates begin once the control
 * is loaded. When the model raises NeedViewAction with Close, CloseView removes the handlers,
 * detaches the context menu's behaviors, clears the five alert lists and the DataContext, and
 * drops the model reference.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Extensions;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Alerts Center view used to show all the modified, triggered and existing alerts by category.
    /// </summary>
    [Export("AlertsCenterView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AlertsCenterView
    {

        #region Private fields

        /// <summary>
        /// The view model.
        /// </summary>
        private IAlertsCenterViewModel _viewModel;

        #endregion Private fields


        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertsCenterView"/> class.
        /// </summary>
        [ImportingConstructor]
        public AlertsCenterView()
        {
            InitializeComponent();

            // The model is created here rather than imported, which is why the importing
            // constructor takes no parameters; it must exist before the PropertyChanged
            // subscription below.
            _viewModel = ClassFactory.CreateInstance<IAlertsCenterViewModel>();
            DataContext = _viewModel;

            Loaded += OnAlertsCenterViewLoaded;
            _viewModel.PropertyChanged += OnAlertsCenterViewModelPropertyChanged;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Handles the Loaded event of the AlertsCenterView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OnAlertsCenterViewLoaded(object sender, RoutedEventArgs e)
        {
            ATTAB.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            // Width tracking starts here rather than in the constructor, so no width is pushed to
            // ATTAB before the view has loaded.
            SizeChanged += OnAlertsCenterViewSizeChanged;
        }

        /// <summary>
        /// Handles the SizeChanged event of the AlertsCenterView control, this is
        /// simply so that the tabs resize based on the size of the control, 
        /// to support the situation where the user has the windows smaller than the system
        /// would normally allow.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs" /> instance containing the event data.</param>
        private void OnAlertsCenterViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the tool is docked, ATTAB is set one pixel narrower than the control, so a new
            // width of 600 gives 599. Otherwise NaN returns it to automatic sizing. The null test
            // covers the model having already been released by CloseView.
            double width = _viewModel != null && _viewModel.ToolLayoutProperties.IsDocked ? (e.NewSize.Width - 1) : Double.NaN;
            ATTAB.SetValue(WidthProperty, width);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the _viewModel control, this closes
        /// the AlertsCenterView when the view model asks for it.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnAlertsCenterViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Close action of NeedViewAction starts teardown; other properties and other
            // actions are ignored.
            if ((e.PropertyName == "NeedViewAction" && _viewModel.NeedViewAction == ViewAction.Close))
            {
                CloseView();
            }
        }

        /// <summary>
        /// Closes this view, cleaning up all the bindings and data contexts 
        /// and clearing any event subscriptions to prevent memory leaks.
        /// </summary>
        private void CloseView()
        {
            // The view's own handlers are removed first so that no load or resize work runs while
            // the view is being torn down.
            Loaded -= OnAlertsCenterViewLoaded;
            SizeChanged -= OnAlertsCenterViewSizeChanged;

            // Detach any behaviors applied to the context menu to prevent a memory leak
            RadContextMenu menu = RadContextMenu.GetContextMenu(LayoutRoot);
            if (menu != null)
            {
                BehaviorCollection behaviors = Interaction.GetBehaviors(menu);
                if (behaviors != null && behaviors.Count > 0)
                {
                    foreach (Behavior behavior in behaviors)
                    {
                        behavior.Detach();
                    }
                }
            }

            // The model is unsubscribed before the reference is dropped, and the null test makes a
            // repeated close skip this step.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnAlertsCenterViewModelPropertyChanged;
                _viewModel = null;
            }

            // Clear the list bindings to prevent memory leaks
            TradeAlertsList.ClearValue(ItemsControl.ItemsSourceProperty);
            PriceAlertsList.ClearValue(ItemsControl.ItemsSourceProperty);
            AccountAlertsList.ClearValue(ItemsControl.ItemsSourceProperty);
            SystemAlertsList.ClearValue(ItemsControl.ItemsSourceProperty);
            EducationAlertsList.ClearValue(ItemsControl.ItemsSourceProperty);

            // The DataContext is cleared last, after the individual list bindings have already
            // been released.
            DataContext = null;
        }
        #endregion Private methods
    }
}
