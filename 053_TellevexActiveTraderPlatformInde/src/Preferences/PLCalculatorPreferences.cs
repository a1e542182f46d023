/*
 * Holds the P/L calculator's column layout and its simulated positions as preference entries, read
 * and written through the base class indexer by scope and a fixed key. The column list lives in
 * the application scope and is rebuilt from the PLCalc column catalog whenever no list is stored.
 * The simulated positions live in the workspace scope, grouped by a string key. Update and
 * UpdateSimulatedPositionsPreferences change the stored data in place, then call UpdatePreference
 * for the matching scope.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [Export(typeof(IPLCalculatorPreferences))]
    [DataContract(Name = "PLCalculatorPreferences", Namespace = "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PLCalculatorPreferences : BasePreferenceData, IPLCalculatorPreferences
    {
        /// <summary>
        /// Column layout is kept per application while simulated positions are kept per workspace;
        /// each property pairs one of these scopes with its key.
        /// </summary>
        private readonly PreferenceType _defaultType = PreferenceType.Application;
        private readonly PreferenceType _preferenceType = PreferenceType.Workspace;

        // The constants are used for serialization, so the names can't be changed.
        private const string PrefColumns = "PLCalcColumns";
        private const string PrefSimulatedPositions = "SimulatedPositionsPreferences";

        [ImportingConstructor]
        public PLCalculatorPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger) :
            base(preferenceDataStore, logger, true)
        {
        }

        public bool IsSimulatedPreferenceLoaded { get; set; }

        [DataMember]
        public Dictionary<string, List<List<Context>>> SimulatedPositionsPreferences
        {
            get
            {
                // An absent entry yields an empty dictionary that is stored at once, so callers
                // never get null and can add to it directly.
                if (this[_preferenceType, PrefSimulatedPositions] != null)
                {
                    return this[_preferenceType, PrefSimulatedPositions] as
                        Dictionary<string, List<List<Context>>>;
                }

                var simulatedPositions = new Dictionary<string, List<List<Context>>>();
                this[_preferenceType, PrefSimulatedPositions] = simulatedPositions;
                return simulatedPositions;
            }

            set
            {
                this[_preferenceType, PrefSimulatedPositions] = value;
            }
        }

        [DataMember]
        public List<OAPositionsColumnPreference> PLCalcColumns
        {
            get
            {
                var positionList = GetBaseColumns();

                // A missing list is replaced by the default catalog columns, written through the
                // setter, then read back so the returned list is the stored one.
                if (positionList == null)
                {
                    RestoreColumnsToDefault();
                    positionList = GetBaseColumns();
                }

                return positionList;
            }
            set
            {
                var existingValue = GetBaseColumns();
                // Assigning the list that is already stored does nothing.
                if (!ReferenceEquals(existingValue, value))
                {
                    this[_defaultType, PrefColumns] = value;
                }
            }
        }

        private List<OAPositionsColumnPreference> GetBaseColumns()
        {
            return this[_defaultType, PrefColumns] as List<OAPositionsColumnPreference>;
        }

        private void RestoreColumnsToDefault()
        {
            // Each default copies only the column ID and width from its catalog entry.
            PLCalcColumns = (from c in OAPositionsColumnNames.GetAllColumns(OAColumnsType.PLCalc)
                             select
                                 new OAPositionsColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth })
                .ToList();
        }

        #region INotifyPropertyChanged event names

        private static readonly PropertyChangedEventArgs PLCalcColumnsChangedEventArgs =
            new PropertyChangedEventArgs("PLCalcColumns");

        #endregion INotifyPropertyChanged event names

        public void Update(List<OAPositionsColumnPreference> columnPreferences)
        {
            // When the caller passes the stored list itself, clearing it first would also empty
            // the source, so the copy and the change notification are skipped; the preference is
            // saved either way.
            if (!ReferenceEquals(PLCalcColumns, columnPreferences))
            {
                PLCalcColumns.Clear();
                PLCalcColumns.AddRange(columnPreferences);

                RaisePropertyChanged(PLCalcColumnsChangedEventArgs);
            }

            UpdatePreference(_defaultType);
        }

        public void UpdateSimulatedPositionsPreferences(string key, List<Context> simulatedPosition)
        {
            List<List<Context>> keyPositions = null;
            // For example, a first call with key "A" creates a one-item list under "A"; a second
            // call with "A" appends to it, giving two simulated positions under that key.
            if (SimulatedPositionsPreferences.TryGetValue(key, out keyPositions))
            {
                keyPositions.Add(simulatedPosition);
            }
            else
            {
                keyPositions = new List<List<Context>>();
                keyPositions.Add(simulatedPosition);
                SimulatedPositionsPreferences.Add(key, keyPositions);
            }

            UpdatePreference(_preferenceType);
        }
    }
}
