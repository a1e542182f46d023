/*
 * Keeps the positions grid's height in step with a splitter, the expander state and the view's own
 * resizing, within the space the rows above it leave free. Splitter drags set an explicit grid
 * height clamped to that space. Shrinking the view takes height from an expanded grid, and a jump
 * of 80 or more returns it to its minimum. A view-model observer lifts the area's height cap once
 * the view model reports that the user has sized the positions.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using MvvmFoundation.Wpf;

    [Export("ProbabilityCalculatorView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ProbabilityCalculatorView : UserControl
    {
        public static readonly DependencyProperty IsPCResetProperty =
            DependencyProperty.Register("IsPCReset", typeof(bool), typeof(ProbabilityCalculatorView),
                                        new PropertyMetadata(OnIsPCResetPropertyChanged));

        private const double MinPositionsHeightWithPositions = 133;
        private const double MinPositionsHeightWithoutPositions = 0;
        private const double MaxPositionsAutoHeight = 173.0;
        private const double ToolBottomBorderHeight = 1;
        private const double PositionsGridHeaderHeight = 29.0;
        private OptionAnalyticsViewModel _viewModel;
        private PropertyObserver<OptionAnalyticsViewModel> _viewModelPropertyObserver;

        public ProbabilityCalculatorView()
        {
            this.InitializeComponent();
            // A first SizeChanged has a previous height of 0, so a first layout of 80 or more
            // resets the grid to its minimum height.
            this.SizeChanged += new SizeChangedEventHandler(this.ProbabilityCalculatorViewSizeChanged);
            this.splitter.DragDelta += this.OnSplitterDragDelta;
            this.DataContextChanged += this.OnDataContextChanged;
            this.PositionsGrid.Collapsed += this.PositionsExpanderCollapsed;
            this.PositionsGrid.Expanded += this.PositionsExpanderExpanded;
            ForceResize();
        }

        private void PositionsExpanderExpanded(object sender, EventArgs e)
        {
            this.PositionsArea.MinHeight = MinPositionsHeightWithPositions;
        }

        private void PositionsExpanderCollapsed(object sender, EventArgs e)
        {
            // The Auto row lets a collapsed area shrink to its header instead of keeping the space
            // the expanded grid had.
            this.PositionsArea.MinHeight = MinPositionsHeightWithoutPositions;
            this.positionsRow.Height = GridLength.Auto;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type leaves _viewModel null, and the existing observer
            // is left as it is.
            this._viewModel = e.NewValue as OptionAnalyticsViewModel;
            if (this._viewModel != null)
            {
                this._viewModelPropertyObserver = new PropertyObserver<OptionAnalyticsViewModel>(this._viewModel);
                // The handler runs when HasUserModifiedPositionsHeight is raised: true removes the
                // cap, and false caps the area at MaxPositionsAutoHeight (173).
                this._viewModelPropertyObserver.RegisterHandler(x => x.HasUserModifiedPositionsHeight, x => this.PositionsArea.MaxHeight = x.HasUserModifiedPositionsHeight ? Double.PositiveInfinity : MaxPositionsAutoHeight);
            }
        }

        private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            this.PositionsGrid.HasUserModifiedHeight = true;
            // Dragging down gives a positive VerticalChange and shrinks the grid; for example, 150
            // minus -50 gives 200.
            var positionsControlViewHeight =
                Math.Max(0, this.PositionsGrid.HierarchicalGridView.ActualHeight - e.VerticalChange);
            if (this.PositionsGrid.IsExpanded)
            {
                // The clamp takes the fixed chrome and the rows above out of the view's height:
                // 600 - 56 - 200 (chart min) - 40 (price bar) - 1 - 29 = 274, so a drag to 350 is
                // limited to 274.
                var adjustedHeight = Math.Max(0, Math.Min(positionsControlViewHeight,
                                          this.ActualHeight - 56.0 - this.ChartRow.MinHeight -
                                          this.PriceBarRow.ActualHeight - ToolBottomBorderHeight - PositionsGridHeaderHeight));
                this.PositionsGrid.HierarchicalGridView.Height = adjustedHeight;    
            }
        }

        private void ProbabilityCalculatorViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize;
            var verticalResize = newSize.Height - e.PreviousSize.Height;
            var minAllowedHeight = 80.0;

            // Growth under 80 is ignored, and only shrinking is applied: 500 to 450 takes a 120
            // grid to 70.
            if (verticalResize < minAllowedHeight)
            {
                var newGridHeight = this.PositionsGrid.HierarchicalGridView.ActualHeight + verticalResize;
                if (verticalResize < 0 && newGridHeight >= 0 && this.PositionsGrid.IsExpanded && newGridHeight < this.PositionsGrid.HierarchicalGridView.ActualHeight)
                {
                    this.PositionsGrid.HierarchicalGridView.Height = newGridHeight;    
                }
            }
            else
            {
                this.PositionsGrid.HierarchicalGridView.Height = this.PositionsGrid.HierarchicalGridView.MinHeight;
            }
        }

        private void ForceResize()
        {
            // Nudging the explicit height changes the grid's Height value during construction.
            this.PositionsGrid.HierarchicalGridView.Height += 1;
        }

        public bool IsPCReset
        {
            get { return (bool)this.GetValue(IsPCResetProperty); }
            set { this.SetValue(IsPCResetProperty, value); }
        }

        private static void OnIsPCResetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
