/*
 * Holds the chart's Recognia event preferences: two display flags, two trading horizons, and two
 * lists of selected event types, each entry an ID plus a trend indication. Setters store the value
 * and call RaisePropertyChanged only when it differs, and the list setters ignore null, so both
 * lists stay non-null from construction on. CopyFrom copies the scalar values through the setters
 * and refills the existing list instances in place. Reset restores the constructor defaults by
 * writing the fields directly. IsRecongniaPreferencesDifferent compares the trading horizon and
 * both lists entry by entry.
 */
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.Common.Models
{
    /// <summary>
    /// This class is used to store a type ID and a view state for a given recognia type. This is used in the JSON within the preferences.
    /// </summary>
    public class RecogniaEventTypeSelectionInfo
    {
        /// <summary>
        /// Event type identifier; IsRecongniaPreferencesDifferent treats two entries as equal only
        /// when both ID and TrendIndication match.
        /// </summary>
        public int ID { get; set; }

        public RecogniaEventTrendIndications TrendIndication { get; set; }
    }

    public class RecogniaPreference : ObservableObject
    {
        /// <summary>
        /// These defaults match the values Reset writes, so a change to one should be made in the
        /// other too.
        /// </summary>
        public RecogniaPreference()
        {
            _showSupportAndResistance = false;
            _showStops = false;
            _tradingHorizon = RecogniaEventTradingHorizon.ShortTerm;
            // The lists are created here so that CopyFrom, Reset and the comparison can call
            // Clear, AddRange and Count without null checks.
            _selectedTechnicalEvents = new List<RecogniaEventTypeSelectionInfo>();
            _selectedAnticipatedEvents = new List<RecogniaEventTypeSelectionInfo>();
            _supportAndResistanceTradingHorizon = RecogniaEventTradingHorizon.MidTerm;
        }

        #region private variables

        private bool _showSupportAndResistance;
        private bool _showStops;
        private RecogniaEventTradingHorizon _tradingHorizon;
        private List<RecogniaEventTypeSelectionInfo> _selectedTechnicalEvents;
        private List<RecogniaEventTypeSelectionInfo> _selectedAnticipatedEvents;
        private RecogniaEventTradingHorizon _supportAndResistanceTradingHorizon;

        #endregion

        #region Support&Resistance

        public bool ShowSupportAndResistance
        {
            get { return _showSupportAndResistance; }
            set
            {
                if (_showSupportAndResistance != value)
                {
                    _showSupportAndResistance = value;
                    RaisePropertyChanged("ShowSupportAndResistance");
                }
            }
        }

        public bool ShowStops
        {
            get { return _showStops; }
            set
            {
                if (_showStops != value)
                {
                    _showStops = value;
                    RaisePropertyChanged("ShowStops");
                }
            }
        }

        #endregion

        #region TechAlert and FutureSights

        public List<RecogniaEventTypeSelectionInfo> SelectedTechnicalEvents
        {
            get { return _selectedTechnicalEvents; }
            set
            {
                if (value == null) //We don't want to have any nulls set on this.
                {
                    return;
                }

                // This is a reference comparison, so reassigning the same list instance after
                // changing its contents raises no notification.
                if (_selectedTechnicalEvents != value)
                {
                    _selectedTechnicalEvents = value;
                    RaisePropertyChanged("SelectedTechnicalEvents");
                }
            }
        }

        public List<RecogniaEventTypeSelectionInfo> SelectedAnticipatedEvents
        {
            get { return _selectedAnticipatedEvents; }
            set
            {
                if (value == null) //We don't want to have any nulls set on this.
                {
                    return;
                }

                if (_selectedAnticipatedEvents != value)
                {
                    _selectedAnticipatedEvents = value;
                    RaisePropertyChanged("SelectedAnticipatedEvents");
                }
            }
        }

        public RecogniaEventTradingHorizon TradingHorizon
        {
            get { return _tradingHorizon; }
            set
            {
                if (_tradingHorizon != value)
                {
                    _tradingHorizon = value;
                    RaisePropertyChanged("TradingHorizon");
                }
            }
        }

        public RecogniaEventTradingHorizon SupportAndResistanceTradingHorizon
        {
            get { return _supportAndResistanceTradingHorizon; }
            set
            {
                if (_supportAndResistanceTradingHorizon != value)
                {
                    _supportAndResistanceTradingHorizon = value;
                    RaisePropertyChanged("SupportAndResistanceTradingHorizon");
                }
            }
        }

        #endregion

        #region Copy/Compare

        public void CopyFrom(RecogniaPreference src)
        {
            // The self check matters: with src == this, the Clear calls below would empty the very
            // lists AddRange then reads from, losing every selection.
            if (src == null || src == this)
                return;

            ShowStops = src.ShowStops;
            ShowSupportAndResistance = src.ShowSupportAndResistance;
            TradingHorizon = src.TradingHorizon;
            SupportAndResistanceTradingHorizon = src.SupportAndResistanceTradingHorizon;

            // The lists are cleared and refilled in place rather than replaced, so any holder of
            // the old list reference sees the new contents; no property change is raised for them.
            // AddRange copies item references, so both preferences then share the same
            // RecogniaEventTypeSelectionInfo objects.
            SelectedAnticipatedEvents.Clear();
            SelectedTechnicalEvents.Clear();

            SelectedAnticipatedEvents.AddRange(src.SelectedAnticipatedEvents);
            SelectedTechnicalEvents.AddRange(src.SelectedTechnicalEvents);
        }

        /// <summary>
        /// Fields are written directly, bypassing the setters, so no property change notifications
        /// are raised for these resets.
        /// </summary>
        public void Reset()
        {
            _showSupportAndResistance = false;
            _showStops = false;
            _tradingHorizon = RecogniaEventTradingHorizon.ShortTerm;
            _supportAndResistanceTradingHorizon = RecogniaEventTradingHorizon.MidTerm;

            _selectedTechnicalEvents.Clear();
            _selectedAnticipatedEvents.Clear();
        }

        //This method checks the trading horizon and ALL Recognia event settings to see if this object differs from the passed in object.
        public bool IsRecongniaPreferencesDifferent(RecogniaPreference src)
        {
            // src is dereferenced without a null check. Only TradingHorizon is compared among the
            // scalar settings; ShowStops, ShowSupportAndResistance and
            // SupportAndResistanceTradingHorizon do not affect the result.
            if (TradingHorizon != src.TradingHorizon)
            {
                return true;
            }

            //Check technical events
            if (src.SelectedTechnicalEvents.Count != SelectedTechnicalEvents.Count)
            {
                return true;
            }

            // Comparison is by position, so order matters: IDs [3, 5] against [5, 3] differ at i =
            // 0 and the method returns true.
            for (int i = 0; i < src.SelectedTechnicalEvents.Count; i++)
            {
                if (SelectedTechnicalEvents[i].ID != src.SelectedTechnicalEvents[i].ID
                    || SelectedTechnicalEvents[i].TrendIndication != src.SelectedTechnicalEvents[i].TrendIndication)
                {
                    return true;
                }
            }

            //Then check anticipated events
            if (src.SelectedAnticipatedEvents.Count != SelectedAnticipatedEvents.Count)
            {
                return true;
            }

            for (int i = 0; i < src.SelectedAnticipatedEvents.Count; i++)
            {
                if (SelectedAnticipatedEvents[i].ID != src.SelectedAnticipatedEvents[i].ID
                    || SelectedAnticipatedEvents[i].TrendIndication != src.SelectedAnticipatedEvents[i].TrendIndication)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
