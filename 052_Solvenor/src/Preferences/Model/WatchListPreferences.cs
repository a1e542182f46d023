/*
 * Holds the watch list settings as one WatchListPreferencesData object under the name WATCHLIST,
 * version 1. WatchListPreferencesSerializer produces and parses its text form, and a successful
 * update replaces PreferenceData with a newly parsed object. Callers that change that data in
 * place call SetIsDirty, since the property setter does not touch the flag. A private helper turns
 * an XML column layout into column and sort entries on a preference item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Solvenor.Infrastructure.Logger;
using Solvenor.Infrastructure.Preferences;
using System.Reflection;

namespace Preferences.Model
{
    public class WatchListPreferences : Preferences, IWatchListPreferences
    {
        #region Member Variables

        private static readonly PropertyChangedEventArgs PreferenceDataChangedEventArgs = new PropertyChangedEventArgs("WatchListPreferencesData");
        /// <summary>
        /// Column used for the sort entry that AddColumns appends.
        /// </summary>
        private const string SymbolColumnID = "Symbol";
        private WatchListPreferencesData prefData;
        private readonly ILogger logger;

        #endregion

        #region Constructors

        public WatchListPreferences(ILogger logger)
            : base()
        {
            this.logger = logger;
            Name = "WATCHLIST";
            Version = 1;
            IsDirty = false;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Loads ColumnDefinitions from the element, copies each column's id and width into the
        /// item's Columns, and appends one Symbol sort entry with SortType.None. A failure at any
        /// step is logged, and the item is returned with whatever was changed before the failure.
        /// </summary>
        private WatchListPreferenceItem AddColumns(WatchListPreferenceItem prefItem, XElement xmlElement)
        {
            try
            {
                ColumnDefinitions colDefs;
                using (var reader = xmlElement.CreateReader())
                {
                    colDefs = ColumnDefinitions.Load(reader);
                }

                prefItem.LockedColumnCount = 1;
                prefItem.Columns.AddRange(colDefs.Columns.Select(c => new WatchListColumnPreference
                    {
                        ColumnID = c.ID,
                        ColumnWidth = c.Width,
                    }));
                prefItem.SortedBy.Add(new WatchListSortedColumnPreference
                    {
                        ColumnID = SymbolColumnID,
                        SortOrder = Solvenor.Commons.Enums.SortType.None,
                    });
            }
            catch(Exception ex)
            {
                logger.Error(MethodBase.GetCurrentMethod(), string.Format("Exception while loading {0} watch list preference data.", prefItem.PreferenceType));
                logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
            return prefItem;
        }

        #endregion

        #region Properties

        public WatchListPreferencesData PreferenceData
        {
            get { return prefData; }
            set { prefData = value; }
        }

        #endregion //Properties

        #region Methods

        public void SetIsDirty()
        {
            IsDirty = true;
        }

        #endregion //Methods
    }
}
