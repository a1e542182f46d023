/*
 * Applies saved column orders and widths from directed-trade preferences to a RadGridView, with
 * one command each for depth-of-book bid, ask and time-and-sales grids. The abstract base holds
 * the preferences and the target grid, subscribes to the preferences' PropertyChanged in its
 * constructor, and supplies InitializeColumns. Each MEF-exported subclass applies its own
 * preference list when executed with a grid, and again whenever that property changes. Execute
 * must run first to set the grid, because InitializeColumns does nothing while the grid is null.
 * The non-shared creation policy gives every import its own instance and subscription.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.ComponentModel;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    public abstract class LoadDTColumnsCommand : BaseCommand
    {
        #region Members

        /// <summary>
        /// These are public fields that subclasses read directly, and the grid is assigned only in
        /// Execute.
        /// </summary>
        public IDirectedTradePreferences preferences;
        public RadGridView grid;

        #endregion Members

        #region Constructor
        
        public LoadDTColumnsCommand(IDirectedTradePreferences dtPreferences)
            : base()
        {
            this.preferences = dtPreferences;
            // The subscription lets the preferences object hold a reference to this command until
            // Dispose removes it.
            this.preferences.PropertyChanged += OnPreferencesPropertyChanged;
            
        } 
       
        #endregion Constructor

        #region Methods
        /// <summary>
        /// The base handler ignores every change, and subclasses override it to react to their own
        /// property name.
        /// </summary>
        public virtual void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        public override bool CanExecute(object parameter)
        {
            return (preferences != null);
        }
        
        /// <summary>
        /// Matched columns get display indexes 0, 1, 2 and so on in list order. For example, for
        /// [Price, Size, Time] where no column is found for Size, Price gets 0 and Time gets 1. A
        /// width of 0 or less, such as the 0 that SaveDTColumnsCommand stores for auto width, keeps
        /// the column's current width.
        /// </summary>
        public void InitializeColumns(List<ColumnPreference> columnPreferences)
        {
            if (grid != null && columnPreferences != null && columnPreferences.Count > 0)
            {
                int i = 0;
                foreach (var pref in columnPreferences)
                {
                    GridViewColumn column = grid.Columns[pref.ColumnID];
                    if (column != null)
                    {
                        if (pref.ColumnWidth > 0)
                        {
                            column.Width = pref.ColumnWidth;
                        }
                        column.DisplayIndex = i++;
                    }
                }
            }
        }

        /// <summary>
        /// The handler is removed before the reference is dropped, because the reference is needed
        /// to unsubscribe.
        /// </summary>
        public void Dispose()
        {
            if (preferences != null)
            {
                this.preferences.PropertyChanged -= OnPreferencesPropertyChanged;
                preferences = null;
            }
            if (grid != null)
            {
                grid = null;
            }
        } 
        #endregion Methods
    }
        
    [Export(typeof(ILoadDTBidColumnsCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoadDTBidColumnsCommand : LoadDTColumnsCommand, ILoadDTBidColumnsCommand
    {
        [ImportingConstructor]
        public LoadDTBidColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            :base(dtPreferences)
        {
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a RadGridView leaves the grid null, so nothing is applied.
            grid = parameter as RadGridView;
            InitializeColumns(preferences.DepthofBookBidColumns);
        }

        public override void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name must match this string exactly, otherwise the change is ignored.
            if (e.PropertyName == "DepthofBookBidColumns")
            {
                InitializeColumns(preferences.DepthofBookBidColumns);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// This hides the base Dispose and only forwards to it, so either call gives the same
        /// cleanup.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }

    [Export(typeof(ILoadDTAskColumnsCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoadDTAskColumnsCommand : LoadDTColumnsCommand, ILoadDTAskColumnsCommand
    {
        [ImportingConstructor]
        public LoadDTAskColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            : base(dtPreferences)
        {
        }

        public override void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This reacts only to changes of the ask column list.
            if (e.PropertyName == "DepthofBookAskColumns")
            {
                InitializeColumns(preferences.DepthofBookAskColumns);
            }
        }

        public override void Execute(object parameter)
        {
            grid = parameter as RadGridView;
            InitializeColumns(preferences.DepthofBookAskColumns);
        }

        #region IDisposable Members

        public new void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
    
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ILoadDTTimeInSalesColumnsCommand))]
    public class LoadDTTimeInSalesColumnsCommand : LoadDTColumnsCommand, ILoadDTTimeInSalesColumnsCommand
    {
        [ImportingConstructor]
        public LoadDTTimeInSalesColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            : base(dtPreferences)
        {
        }

        public override void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This reacts only to changes of the time-and-sales column list.
            if (e.PropertyName == "TimeInSalesColumns")
            {
                InitializeColumns(preferences.TimeInSalesColumns);
            }
        }

        public override void Execute(object parameter)
        {
            grid = parameter as RadGridView;
            InitializeColumns(preferences.TimeInSalesColumns);
        }

        #region IDisposable Members

        public new void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
