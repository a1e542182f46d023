/*
 * Holds the probability calculator's column layout as an application-scope preference entry
 * reached through the base class indexer. Reading ProbCalcColumns when nothing is stored fills it
 * from the ProbCalc column catalog. Update copies a caller's columns into the stored list before
 * asking the base to save that scope.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [Export(typeof(IProbCalculatorPreferences))]
    [DataContract(Name = "ProbCalculatorPreferences", Namespace = "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProbCalculatorPreferences : BasePreferenceData, IProbCalculatorPreferences
    {
        private readonly PreferenceType _defaultType = PreferenceType.Application;

        // The constants are used for serialization, so the names can't be changed.
        private const string PrefColumns = "ProbCalcColumns";


        [ImportingConstructor]
        public ProbCalculatorPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
        }

        [DataMember]
        public List<OAPositionsColumnPreference> ProbCalcColumns
        {
            get
            {
                var positionList = GetBaseColumns();

                // Defaults are written through the setter and then read back, so the caller
                // receives the instance that is actually stored.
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
                // Reassigning the list that is already stored leaves the entry untouched.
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
            ProbCalcColumns = (from c in OAPositionsColumnNames.GetAllColumns(OAColumnsType.ProbCalc)
                               select
                                   new OAPositionsColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth })
                .ToList();
        }

        #region INotifyPropertyChanged event names

        /// <summary>
        /// One instance is shared by all objects of this class; its name has to match the property
        /// so listeners see which value changed.
        /// </summary>
        private static readonly PropertyChangedEventArgs ProbCalcColumnsChangedEventArgs =
            new PropertyChangedEventArgs("ProbCalcColumns");

        #endregion INotifyPropertyChanged event names

        public void Update(List<OAPositionsColumnPreference> columnPreferences)
        {
            // Passing the stored list back skips the in-place copy, since clearing it would also
            // wipe the argument; UpdatePreference runs in both cases.
            if (!ReferenceEquals(ProbCalcColumns, columnPreferences))
            {
                ProbCalcColumns.Clear();
                ProbCalcColumns.AddRange(columnPreferences);

                RaisePropertyChanged(ProbCalcColumnsChangedEventArgs);
            }
            UpdatePreference(_defaultType);
        }
    }
}
