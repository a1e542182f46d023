/*
 * Code-behind for the profit and loss calculator view. It keeps the positions grid and its
 * splitter sized against the chart rows, and it rebuilds the grid columns when the view model's
 * column preferences change. It also drops its subscriptions when the view model asks for a modal
 * close. The view model is obtained only in DataContextChanged, which moves the preference
 * subscription to the new model. Loaded and Unloaded add and remove the NeedViewAction listener,
 * and CloseView detaches everything and clears the model reference.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using MvvmFoundation.Wpf;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for ProfitLossCalculatorView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("ProfitLossCalculatorView", typeof(UserControl))]
    public partial class ProfitLossCalculatorView
    {
        public ProfitLossCalculatorView()
        {
            InitializeComponent();

            SizeChanged += ProfitLossCalculatorViewSizeChanged;           
            splitter.DragDelta += OnSplitterDragDelta;
            DataContextChanged += OnDataContextChanged;
            PositionsGrid.Collapsed += PositionsExpanderCollapsed;
            PositionsGrid.Expanded += PositionsExpanderExpanded;
            //Setting X-axis Binding proper as we are using angular deviations defined under Probability Bar.
            profitChart.BottomAxis = profitChart.Axes.OfType<ATNumericXAxis>().FirstOrDefault();
            // The ruler is bound to whatever BottomAxis was just chosen, so it must be set after
            // it; if the chart has no ATNumericXAxis, both end up null.
            profitChart.HorizontalRuler.Axis = profitChart.BottomAxis;

            Loaded += OnProfitLossCalculatorViewLoaded;
            Unloaded += OnProfitLossCalculatorViewUnloaded;
        }

        void OnProfitLossCalculatorViewLoaded(object sender, RoutedEventArgs e)
        {
            // The NeedViewAction listener is attached only while SelectedTabIndex is 3.
            if (_viewModel != null && _viewModel.SelectedTabIndex == 3)
            {
                //We need this for ViewRequestingToModalClose only when our Simulated postion Window activates on Profit & Loss Calculator Screen.
                //To avoid duplication, Removing & Adding again on Profit & Loss Calculator Screen.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                // Only the modal-close request is acted on; other NeedViewAction values are
                // ignored.
                if (_viewModel.NeedViewAction == ViewAction.ViewRequestingToModalClose)
                {
                    CloseView();
                }
            }
        }

        void PositionsExpanderExpanded(object sender, EventArgs e)
        {
            // An expanded positions area keeps a 133 minimum height.
            PositionsArea.MinHeight = MinPositionsHeightWithPositions;
        }

        void PositionsExpanderCollapsed(object sender, EventArgs e)
        {
            PositionsArea.MinHeight = MinPositionsHeightWithoutPositions;
            // Returning the row to Auto lets it size to the collapsed content again instead of
            // keeping the height it had while expanded.
            positionsRow.Height = GridLength.Auto;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old model's preferences are unsubscribed before the model is replaced, so a
            // previous model stops driving this grid's columns.
            if (_viewModel != null && _viewModel.PLCalcPreferences != null)
            {
                _viewModel.PLCalcPreferences.PropertyChanged -= ColumnPreferencesChanged;
            }

            // A DataContext that is not an OptionAnalyticsViewModel leaves _viewModel null, and
            // the model-dependent handlers then do nothing.
            _viewModel = e.NewValue as OptionAnalyticsViewModel;

            if (_viewModel != null)
            {
                if (_viewModel.PLCalcPreferences != null)
                {
                    _viewModel.PLCalcPreferences.PropertyChanged += ColumnPreferencesChanged;
                }
              
                // Until HasUserModifiedPositionsHeight becomes true, the positions area is capped
                // at MaxPositionsAutoHeight (173); once it is true, the cap becomes infinity so
                // the user's drag is not clipped.
                _viewModelPropertyObserver = new PropertyObserver<OptionAnalyticsViewModel>(_viewModel)
                                              .RegisterHandler(x => x.HasUserModifiedPositionsHeight,
                                                               x =>
                                                               PositionsArea.MaxHeight =
                                                               x.HasUserModifiedPositionsHeight
                                                                   ? Double.PositiveInfinity
                                                                   : MaxPositionsAutoHeight);
            }
        }

        private void ColumnPreferencesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a PLCalcColumns change rebuilds the columns, using the current model's
            // preferences.
            if (e.PropertyName == "PLCalcColumns" && _viewModel != null)
            {
                PositionsGrid.UpdateColumns(_viewModel.PLCalcPreferences);
            }
        }

        private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Any drag marks the height as user modified, even while the grid is collapsed.
            PositionsGrid.HasUserModifiedHeight = true;
            // Dragging down (positive VerticalChange) shrinks the grid: 200 tall with a change of
            // 30 gives 170, and a change of 250 gives -50, which is floored to 0.
            var height = Math.Max(0, PositionsGrid.HierarchicalGridView.ActualHeight - e.VerticalChange);

            // While collapsed, the computed height is discarded and the grid height is left as it
            // was.
            if (PositionsGrid.IsExpanded)
            {
                // Don't allow user to drag our of the view - minimum the chart needs to display
                height = Math.Max(0, Math.Min(height, ActualHeight - ChartSettingsRow.ActualHeight - ChartControlsRow.ActualHeight -
                                          ChartRow.MinHeight - PriceBarRow.ActualHeight - ToolBottomBorderHeight -
                                          PositionsGridHeaderHeight));

                // With ActualHeight 600, rows of 40, 30 and 20, a chart minimum of 150 and the
                // constants 1 and 29, the cap is 330, so a requested 400 becomes 330.
                PositionsGrid.HierarchicalGridView.Height = height;
            }
        }

        private void ProfitLossCalculatorViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                // The block is skipped only when the new height equals InitialToolHeight minus 80
                // exactly, for example 520 when the initial height is 600.
                if (Math.Abs(e.NewSize.Height - _viewModel.InitialToolHeight + 80) > 0) //if going back to original refrigerator position positions gird show's error visual
                {
                    var height = e.NewSize.Height - e.PreviousSize.Height;
                    var newPositionsGridHeight = PositionsGrid.HierarchicalGridView.ActualHeight + height;

                    // Only shrinking is followed: going from 700 to 650 gives -50, so an expanded
                    // grid of 200 becomes 150. A grid of 30 would reach -20 and is left alone, and
                    // growth never enlarges the grid.
                    if (height < 0 && newPositionsGridHeight >= 0 && PositionsGrid.IsExpanded &&
                        newPositionsGridHeight < PositionsGrid.HierarchicalGridView.ActualHeight)
                    {
                        PositionsGrid.HierarchicalGridView.Height = newPositionsGridHeight;
                    }
                }
            }
        }

        void OnProfitLossCalculatorViewUnloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                //Not removing same event here (OnProfitLossCalculatorViewLoaded,OnProfitLossCalculatorViewUnLoaded) as this will remove the event attached from Profit & Loss Calculator View Model.
                //Because this is global event.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        #region Garbage Collection

        void CloseView()
        {
            // Removing the Loaded handler stops a later load from attaching the NeedViewAction
            // listener again after the close.
            this.Unloaded -= this.OnProfitLossCalculatorViewUnloaded;
            this.Loaded -= this.OnProfitLossCalculatorViewLoaded;
           
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                if (_viewModel.PLCalcPreferences != null)
                {
                    _viewModel.PLCalcPreferences.PropertyChanged -= ColumnPreferencesChanged;
                }
                // After this, the size and column handlers see no model until a new DataContext
                // arrives.
                _viewModel = null;
            }
        }

        #endregion

        #region Fields

        private const double MinPositionsHeightWithPositions = 133;
        private const double MinPositionsHeightWithoutPositions = 0; // Any minimum here will cause an additional 25px height at the end of the view!
        private const double MaxPositionsAutoHeight = 173; // once it toggles on positions, we want to show at least chartARea is in view
        /// <summary>
        /// These two constants and the row heights are subtracted from ActualHeight in
        /// OnSplitterDragDelta to cap the grid height.
        /// </summary>
        private const double ToolBottomBorderHeight = 1;
        private const double PositionsGridHeaderHeight = 29;        
        private OptionAnalyticsViewModel _viewModel;
        private PropertyObserver<OptionAnalyticsViewModel> _viewModelPropertyObserver;
        #endregion
    }
}
