/*
 * Lays out the header of an option-chain group row so that its labels line up with the columns of
 * the enclosing RadGridView. On Loaded the control finds that grid and builds the expiration text:
 * the group's own date for single-leg views, or every selected date joined by " - " otherwise. It
 * then subscribes to the grid's column-width and layout events and to the grid view model's
 * property changes, and Unloaded removes those subscriptions. Each of these events, and every data
 * context change after the first, leads to CalculateColumnWidths. That method walks the visible
 * columns in display order, sizes the date box to the strike column and places the left and right
 * side labels. The firstPass flag and _isOneSided carry layout state from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System.Diagnostics.CodeAnalysis;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class CallsPutsGroupRowControl : UserControl
    {
        #region Variables

        /// <summary>
        /// Strike width used on the first layout pass and after a switch from a multi-leg to a
        /// single-leg strategy; it is also set briefly on the strike column so that an Auto width
        /// measures again.
        /// </summary>
        private const double _defStrikeWidth = 65;
        /// <summary>
        /// Horizontal margin around the labels when the strike column is not the first column.
        /// </summary>
        private const int _labelWidthOffset = 5;
        private const int _labelHeightOffset = -2;
        private const int _updateInterval = 4;
        private string _expDate;
        private string _leftSideText = "CALLS";
        private string _rightSideText = "PUTS";
        /// <summary>
        /// True while the strike column sits at display index 0, so no calls columns lie to its
        /// left; CalculateColumnWidths sets it and then picks margins and label visibility from it.
        /// </summary>
        private bool _isOneSided;
        private string _oldStrategy = string.Empty;

        /// <summary>
        /// Enclosing grid, found by walking up the tree on Loaded; while it is null no
        /// subscriptions are made and no widths are computed.
        /// </summary>
        private RadGridView _parentGrid;
        /// <summary>
        /// Strike column of the parent grid, looked up by key; its ActualWidth is the width passed
        /// to most CalculateColumnWidths calls.
        /// </summary>
        private IOptionChainGridViewColumn _parentGridStrikeColumn;
        private IOptionChainGridViewColumn _parentGridSymbolColumn;
        /// <summary>
        /// Group bound as DataContext, kept so that the next data context change can compare the
        /// old strategy with the new one.
        /// </summary>
        private GroupingOptionChainItemData _currentGroup;
        /// <summary>
        /// Makes the first CalculateColumnWidths pass that reaches the strike column seed the
        /// widths from _defStrikeWidth and the measured label; it is cleared there and not set
        /// again.
        /// </summary>
        private bool firstPass = true;

        #endregion

        #region Properties
        public string ExpDate
        {
            get
            {
                return _expDate;
            }
            set
            {
                if (_expDate != value)
                {
                    _expDate = value;
                }
            }
        }

        /// <summary>
        /// Text for tbLeft in a two-sided layout; CalculateColumnWidths replaces it for one-sided
        /// and spread layouts.
        /// </summary>
        public string LeftSideText
        {
            get { return _leftSideText; }

            set
            {
                if (!_leftSideText.Equals(value))
                {
                    if (_leftSideText != value)
                    {
                        _leftSideText = value;
                    }
                }
            }
        }

        public string RightSideText
        {
            get { return _rightSideText; }

            set
            {
                if (!_rightSideText.Equals(value))
                {
                    _rightSideText = value;
                }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Grid lookups wait for Loaded, because the control has no parent while it is being
        /// constructed.
        /// </summary>
        public CallsPutsGroupRowControl()
        {
            InitializeComponent();
            Loaded += OnCallsPutsGroupRowControlLoaded;
            Unloaded += OnCallsPutsGroupRowControlUnloaded;
            DataContextChanged += CallsPutsGroupRowControl_DataContextChanged;
        }

        #endregion

        #region Events Handler
        /// <summary>
        /// Removes the subscriptions made on Loaded so that the grid and its view model stop
        /// calling into a control that has left the tree; the next Loaded resolves the grid again.
        /// </summary>
        private void OnCallsPutsGroupRowControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentGrid != null)
            {
                _parentGrid.ColumnWidthChanged -= OnParentColumnWidthChanged;
                _parentGrid.LayoutUpdated -= ParentGrid_LayoutUpdated;
                if (_parentGrid.DataContext is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)_parentGrid.DataContext).PropertyChanged -= ParentGridDataContext_PropertyChanged;
                }
            }
        }

        private void OnCallsPutsGroupRowControlLoaded(object sender, RoutedEventArgs e)
        {
            _parentGrid = this.ParentOfType<RadGridView>();
            if (_parentGrid == null)
            {
                return;
            }
            // Removing the handler before adding it keeps a single handler attached when Loaded
            // fires more than once.
            if (_parentGrid != null && _parentGrid.DataContext is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)_parentGrid.DataContext).PropertyChanged -= ParentGridDataContext_PropertyChanged;
                ((INotifyPropertyChanged)_parentGrid.DataContext).PropertyChanged += ParentGridDataContext_PropertyChanged;
            }

            // The cast gives null when a column is absent or is not an IOptionChainGridViewColumn,
            // and the strike column's uses below check for that.
            _parentGridStrikeColumn = ((RadGridView)_parentGrid).Columns["StrikePrice"] as IOptionChainGridViewColumn;
            _parentGridSymbolColumn = ((RadGridView)_parentGrid).Columns["PrimaryOption.Symbol"] as IOptionChainGridViewColumn;

            GroupingOptionChainItemData groupingOptionChainDataItem = this.DataContext as GroupingOptionChainItemData;
            IOptionChainViewModel viewModel = _parentGrid.DataContext as IOptionChainViewModel;
            string expString = null;

            // Single-leg views show the group's expiration; other views list every selected
            // expiration, so Mar 15 and Apr 19 give "Mar 15 - Apr 19".
            if (viewModel.IsSingleLeg)
            {
                if (groupingOptionChainDataItem != null)
                {
                    DateTime expDate = groupingOptionChainDataItem.ExpirationDate;
                    expString = expDate.ToString("MMM dd");
                    _oldStrategy = groupingOptionChainDataItem.CurrentStrategy.GetStringValue();
                }
            }
            else
            {
                List<ExpirationData> expirations = viewModel.ExpirationDates.Where(date => date.IsSelected).ToList();

                if (expirations.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < expirations.Count; ++i)
                    {
                        // The separator is left out only for the last entry, where Count - i
                        // equals 1.
                        sb.AppendFormat("{0}{1}", expirations[i].Date.ToString("MMM dd"),
                            expirations.Count - i == 1 ? string.Empty : " - ");
                    }
                    expString = sb.ToString();
                }
            }
            // expString stays null when no text applies, for example when no expiration is
            // selected, so the label shows nothing.
            this.ExpDate = expString;
            tbExpiration.Text = ExpDate;

            if (_parentGridStrikeColumn != null)
            {
                CalculateColumnWidths(_parentGridStrikeColumn.ActualWidth);
            }

            // LayoutUpdated is attached so that the first finished layout recomputes with measured
            // column widths; its handler detaches itself after one call.
            if (_parentGrid != null)
            {
                _parentGrid.ColumnWidthChanged -= OnParentColumnWidthChanged;
                _parentGrid.ColumnWidthChanged += OnParentColumnWidthChanged;
                _parentGrid.LayoutUpdated -= ParentGrid_LayoutUpdated;
                _parentGrid.LayoutUpdated += ParentGrid_LayoutUpdated;
            }
        }

        private void OnParentColumnWidthChanged(object sender, EventArgs e)
        {
            if (_parentGridStrikeColumn != null)
            {
                CalculateColumnWidths(_parentGridStrikeColumn.ActualWidth);
            }
        }

        /// <summary>
        /// One-shot handler: it recomputes with the current strike width and then unsubscribes,
        /// because LayoutUpdated fires after every layout pass. UpdateGroup and ColumnAutoResized
        /// attach it again.
        /// </summary>
        private void ParentGrid_LayoutUpdated(object sender, EventArgs e)
        {
            if (_parentGridStrikeColumn != null)
            {
                CalculateColumnWidths(_parentGridStrikeColumn.ActualWidth);
            }
            if (_parentGrid != null)
            {
                _parentGrid.LayoutUpdated -= ParentGrid_LayoutUpdated;
            }
        }

        /// <summary>
        /// UpdateGroup runs only when a group was already bound, so the first binding is handled by
        /// Loaded. Its flag is true when the old strategy was multi-leg and the new one is
        /// single-leg.
        /// </summary>
        private void CallsPutsGroupRowControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isSLG = _currentGroup != null;

            var oldStrategy = default(OptionStrategy);
            if (_currentGroup != null)
            {
                oldStrategy = _currentGroup.CurrentStrategy;
            }

            _currentGroup = e.NewValue as GroupingOptionChainItemData;
            if (_currentGroup != null)
            {
                if (isSLG)
                {
                    UpdateGroup(oldStrategy.IsMultiLegOptionStrategy() && _currentGroup.CurrentStrategy.IsSingleLegOptionStrategy());
                }
            }
        }

        /// <summary>
        /// Reacts to two view-model property names and ignores all others.
        /// </summary>
        private void ParentGridDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayColumns":
                    if (_parentGridStrikeColumn != null)
                    {
                        CalculateColumnWidths(_parentGridStrikeColumn.ActualWidth);
                    }
                    break;
                case "CurrentStrategy":
                    // Setting a fixed width and then Auto again makes an Auto-sized strike column
                    // measure again for the new strategy; this step needs the strike column found
                    // on Loaded.
                    var strikeCol = (Telerik.Windows.Controls.GridViewColumn)_parentGridStrikeColumn;
                    if (strikeCol.Width.IsAuto)
                    {
                        strikeCol.Width = _defStrikeWidth;
                        strikeCol.Width = GridViewLength.Auto;
                    }
                    break;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Attaches the one-shot LayoutUpdated handler again, so the next layout pass recomputes
        /// label positions after a column is auto-resized.
        /// </summary>
        internal void ColumnAutoResized()
        {
            if (_parentGrid != null)
            {
                _parentGrid.LayoutUpdated += ParentGrid_LayoutUpdated;
            }
        }

        /// <summary>
        /// Refreshes the row for a newly bound group. It resets the date and the left label,
        /// recomputes widths and attaches the one-shot layout handler so the work repeats once the
        /// grid has laid out. After a multi-leg to single-leg switch it uses _defStrikeWidth
        /// instead of the strike column's current width.
        /// </summary>
        private void UpdateGroup(bool isMultiToSingle)
        {
            // Update the group info.
            DateTime expDate = _currentGroup.ExpirationDate;
            ExpDate = expDate.ToString("MMM dd");
            tbExpiration.Text = ExpDate;
            tbLeft.Text = "CALLS";
            LeftSideText = "CALLS";

            if (_parentGridStrikeColumn != null)
            {
                CalculateColumnWidths(isMultiToSingle ? _defStrikeWidth : _parentGridStrikeColumn.ActualWidth);
            }

            if (_parentGrid != null)
            {
                _parentGrid.LayoutUpdated -= ParentGrid_LayoutUpdated;
                _parentGrid.LayoutUpdated += ParentGrid_LayoutUpdated;
            }
        }

        /// <summary>
        /// Widths of the visible columns before the strike column add up to callsWidth; the strike
        /// column sets the date box width and the margins, and the columns after it are not summed.
        /// The left label is then shifted by callsWidth less an offset, and the label texts and
        /// visibility follow the current strategy. redraw records whether a visible strike column
        /// was found.
        /// </summary>
        private void CalculateColumnWidths(double strikeWidth)
        {
            double callsWidth = 0;
            double minStrikeWidth = 0;
            bool isCalls = true;
            bool redraw = false;

            if (_parentGrid != null)
            {
                _parentGrid.Columns.OrderBy(c => c.DisplayIndex).Cast<Telerik.Windows.Controls.GridViewColumn>().ToList().ForEach(column =>
                {
                    if (column.IsVisible)
                    {
                        if (column == _parentGridStrikeColumn)
                        {
                            if (firstPass)
                            {
                                firstPass = false;
                                // First pass: the date box starts at 65, with the border at 64.
                                // minStrikeWidth becomes the label's measured width plus 10 when
                                // the label is wider than the column, or else the column's width.
                                strikeWidth = minStrikeWidth = _defStrikeWidth;
                                tbExpiration.Width = minStrikeWidth = strikeWidth;
                                borderDate.Width = strikeWidth - 1;
                                if (tbExpiration.ActualWidth > column.ActualWidth)
                                {
                                    minStrikeWidth = tbExpiration.ActualWidth + 10;
                                }
                                else
                                {
                                    minStrikeWidth = column.ActualWidth;
                                    strikeWidth = minStrikeWidth;
                                }
                            }
                            else
                            {
                                // Later passes size the date box to the width passed in and detach
                                // the layout handler, which keeps it one-shot.
                                tbExpiration.Width = minStrikeWidth = strikeWidth;
                                borderDate.Width = strikeWidth - 1;
                                _parentGrid.LayoutUpdated -= ParentGrid_LayoutUpdated;
                            }


                            strikeWidth = column.ActualWidth;
                            if (column.ActualWidth < minStrikeWidth)
                            {
                                strikeWidth = minStrikeWidth;
                            }
                            
                            // A strike column in first position has no calls columns to its left,
                            // so the row is one-sided and the date box and right border each move
                            // 5 units at their shared edge.
                            if (column.DisplayIndex == 0)
                            {
                                if (!_isOneSided)
                                {
                                    _isOneSided = true;
                                }

                                borderDate.Margin = new Thickness(0, 0, -5, 0);
                                borderDate.Width += 0;
                                CPtbRightBorder.Margin = new Thickness(5, 0, 0, 0);
                                tbExpiration.Margin = new Thickness(-1, _labelHeightOffset, -1, _labelHeightOffset);
                            }
                            else
                            {
                                if (_isOneSided)
                                {
                                    _isOneSided = false;
                                }
                                borderDate.Margin = new Thickness(0, 0, 0, 0);
                                CPtbRightBorder.Margin = new Thickness(0, 0, 0, 0);
                                tbExpiration.Margin = new Thickness(_labelWidthOffset, _labelHeightOffset, _labelWidthOffset, _labelHeightOffset);
                            }
                            redraw = true;
                            // Once the strike column has been reached, later columns stop adding
                            // to callsWidth.
                            isCalls = false;
                        }
                        else
                        {
                            if (isCalls)
                            {
                                callsWidth += column.ActualWidth;
                            }
                        }
                    }
                });

                GroupingOptionChainItemData groupingOptionChainDataItem = this.DataContext as GroupingOptionChainItemData;
                if (groupingOptionChainDataItem != null)
                {
                    tbRight.Margin = new Thickness(_labelWidthOffset, _labelHeightOffset, _labelWidthOffset, _labelHeightOffset);
                    if (_isOneSided == false)
                    {
                        borderDate.Margin = new Thickness(0, 0, 0, 0);
                        // The left margin is callsWidth less 41 for single-leg strategies or 91
                        // otherwise, and one less for the four listed strategies; for example, 300
                        // of calls columns with OptionsChainCalls gives 300 - 1 - 41 = 258.
                        double borderDateOffset = 41.0;
                        if (!groupingOptionChainDataItem.CurrentStrategy.IsSingleLegOptionStrategy())
                        {
                            borderDateOffset = 91.0;
                        }
                        double tbLeftPad = callsWidth;
                        if (groupingOptionChainDataItem.CurrentStrategy == OptionStrategy.OptionsChainCalls
                            || groupingOptionChainDataItem.CurrentStrategy == OptionStrategy.OptionsChainLongPut
                            || groupingOptionChainDataItem.CurrentStrategy == OptionStrategy.OptionsChainBullPut
                            || groupingOptionChainDataItem.CurrentStrategy == OptionStrategy.OptionsChainPuts)
                        {
                            tbLeftPad--;
                        }

                        tbLeftPad -= borderDateOffset;
                        tbLeft.Margin = new Thickness(tbLeftPad, _labelHeightOffset, _labelWidthOffset, _labelHeightOffset);
                        tbLeft.Text = LeftSideText;
                        tbRight.Text = RightSideText;
                        // Visibility is restored only when the strike column was laid out, which
                        // undoes a collapse from an earlier one-sided pass.
                        if (redraw)
                        {
                            SetControlVisibility(border, Visibility.Visible);
                            SetControlVisibility(tbExpiration, Visibility.Visible);
                            SetControlVisibility(tbLeft, Visibility.Visible);
                        }
                    }
                    else if (redraw)
                    {
                        LeftSideText = string.Empty;
                        tbLeft.Text = LeftSideText;
                        tbExpiration.Margin = new Thickness(_labelWidthOffset, _labelHeightOffset, _labelWidthOffset, _labelHeightOffset);
                        border.BorderThickness = new Thickness(1, 1, 1, 1);
                        SetControlVisibility(border, Visibility.Collapsed);
                        SetControlVisibility(tbExpiration, Visibility.Visible);
                        SetControlVisibility(tbLeft, Visibility.Collapsed);
                    }

                    // A single-leg strategy shows one side label: CALLS for OptionsChainLongCall
                    // and PUTS for every other single-leg strategy.
                    if (groupingOptionChainDataItem.CurrentStrategy.IsSingleLegOptionStrategy())
                    {
                        RightSideText = GetSLORightSideText(groupingOptionChainDataItem.CurrentStrategy);
                        tbRight.Text = RightSideText;
                        SetControlVisibility(tbRight, Visibility.Visible);
                        _oldStrategy = groupingOptionChainDataItem.CurrentStrategy.GetStringValue();
                    }
                    else
                    {
                        // Single-spread strategies hide the right label and keep the current left
                        // text; other multi-leg strategies label both sides as spreads.
                        if (groupingOptionChainDataItem.CurrentStrategy.IsSingleSpreadOptionStrategy())
                        {
                            RightSideText = string.Empty;
                        }
                        else
                        {
                            LeftSideText = "CALL SPREADS";
                            RightSideText = "PUT SPREADS";
                        }
                        tbRight.Text = RightSideText;
                        tbLeft.Text = LeftSideText;
                        SetControlVisibility(tbRight, groupingOptionChainDataItem.CurrentStrategy.IsSingleSpreadOptionStrategy() ? Visibility.Collapsed : Visibility.Visible);
                    }
                }

                // The spacer after the right label takes the calls width less the label's set
                // Width.
                borderAftertbRight.Width = callsWidth - tbRight.Width;
            }
        }

        private static string GetSLORightSideText(OptionStrategy strategy)
        {
            return strategy.Equals( OptionStrategy.OptionsChainLongCall)
                                ? "CALLS"
                                : "PUTS";
        }

        /// <summary>
        /// Visibility is written only when it differs, so an unchanged value does not set the
        /// dependency property again.
        /// </summary>
        private void SetControlVisibility(FrameworkElement control, Visibility visibility)
        {
            if (control.Visibility != visibility)
            {
                control.Visibility = visibility;
            }
        }
        #endregion
    }    
}
