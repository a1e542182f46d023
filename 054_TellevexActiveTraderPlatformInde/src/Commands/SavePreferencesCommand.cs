using System;
using System.Linq;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    /// <summary>
    /// Command will take our user preferences and store them in the preference data.
    /// </summary>
    public class SavePreferencesCommand : BaseCommand, IDisposable
    {
        #region Private Members
        private IOptionChainViewModel _viewModel = null;
        private IOptionChainPreferences _optionChainPreferences = null;
        private bool _disposed;
        #endregion Private Members

        #region Constructor
        /// <summary>
        /// Our constructor takes an instance of our view model. This is where we get the column headers that we
        /// need to save.
        /// </summary>
        /// <param name="viewModel"></param>
        public SavePreferencesCommand( IOptionChainViewModel viewModel )
        {
            _viewModel = viewModel;
            _optionChainPreferences = ClassFactory.CreateInstance<IOptionChainPreferences>();
            
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
        #endregion Constructor

        #region Private Methods

        private void OnViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Sort changes are recorded only while CanExecute holds, so sorting a docked view or a
            // multi-leg strategy leaves the saved sort unchanged.
            if (e.PropertyName == "CurrentSort" && CanExecute(null))
            {
                // Only the current single sort column is kept; any earlier list of sorts is
                // discarded.
                _optionChainPreferences.PreferenceData.SortedBy.Clear();
                _optionChainPreferences.PreferenceData.SortedBy.Add( new OptionChainSortedColumnPreference
                                                                         {
                                                                             ColumnID = _viewModel.CurrentSort.PropertyName,
                                                                             SortOrder = _viewModel.CurrentSort.Direction
                                                                         });
            }
        }
        #endregion Private Methods
        #region Public Methods
        /// <summary>
        /// True if the preferences and view model are available, the view is undocked and the current strategy
        /// is a single leg option strategy.
        /// </summary>
        /// <param name="parameter">RadGridView</param>
        /// <returns>True if we can execute this command</returns>
        public override bool CanExecute( object parameter )
        {
            // IsDocked is tested first, so CurrentStrategy is read only for an undocked view.
            return _optionChainPreferences != null && _viewModel != null && !_viewModel.IsDocked &&
                        _viewModel.CurrentStrategy.IsSingleLegOptionStrategy();//must be undocked and only single leg options currently supported by our business logic
        }

        /// <summary>
        /// Execute our command by copying the column preferences from the view model into our preferences.
        /// </summary>
        /// <param name="parameter">RadGridView</param>
        public override void Execute( object parameter )
        {
            // Execute does not check CanExecute itself. The whole column list is replaced, so
            // columns missing from ColumnPreferencesData lose their saved widths; a width of zero
            // or less is stored as it is and ignored when the grid loads.
            _optionChainPreferences.PreferenceData.Columns = _viewModel.ColumnPreferencesData.Values.Select(c =>
                    new OptionChainColumnPreference
                        {
                            ColumnID = c.ColumnID, 
                            ColumnWidth = c.ColumnWidth
                        }).ToList();
        }
        #endregion Public Methods

        #region IDisposable Methods
        /// <summary>
        /// Release all of the unmanaged resources
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing )
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_viewModel != null)
                    {
                        // Unsubscribing stops later sort changes from being written to preferences
                        // after disposal.
                        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                    }
                }
            }
            // Repeated Dispose calls find the flag set and do nothing more.
            _disposed = true;
        }
        #endregion IDisposable Methods
    }
}
