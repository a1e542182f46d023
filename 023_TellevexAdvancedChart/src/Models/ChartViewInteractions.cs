/*
 * Holds the interaction objects that chart view-model code fires to ask the view to act, such as
 * regenerating, clearing or printing the chart, scrolling, plotting objects, handling streaming
 * ticks, or opening dialogs for settings, stops, support and resistance, or saving. Each object is
 * created once in the constructor and kept in a readonly field, so anything holding a property
 * value keeps the same instance for the object's lifetime. Fifteen are InteractionTrigger and six
 * are InteractionRequest<IInteraction>. Code in the same assembly can reach the concrete fields
 * through their internal access, while other code goes through the public properties.
 */
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartViewInteractions : ViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Internal readonly fields are assigned only in the constructor. Other types in this
        /// assembly can reach them as their concrete types, even where the matching property
        /// exposes only IInteractionTrigger.
        /// </summary>
        internal readonly InteractionRequest<IInteraction> _chartSettings;
        internal readonly InteractionTrigger _clearChart;
        internal readonly InteractionTrigger _clearCustomCursors;
        internal readonly InteractionTrigger _connectChartToHistory;
        internal readonly InteractionTrigger _invalidateScrollInfo;
        internal readonly InteractionTrigger _plotObjects;
        internal readonly InteractionTrigger _processStreamingTick;
        internal readonly InteractionTrigger _refreshHistory;
        internal readonly InteractionTrigger _regenerateChart;
        internal readonly InteractionRequest<IInteraction> _saveCurrentView;
        internal readonly InteractionTrigger _scrollViewer;
        internal readonly InteractionTrigger _setBarSpacingForRange;
        internal readonly InteractionTrigger _setCustomCursor;
        internal readonly InteractionTrigger _unlockEnforcedStartBar;
        internal readonly InteractionTrigger _print;
        internal readonly InteractionRequest<IInteraction> _patternsAndEvents;
        internal readonly InteractionRequest<IInteraction> _modifyStops;
        internal readonly InteractionRequest<IInteraction> _modifySupportResistance;
        internal readonly InteractionTrigger _showMessageBox;
        internal readonly InteractionTrigger _showRecogniaTooltip;
        internal readonly InteractionRequest<IInteraction> _saveAsImage;

        #endregion

        #region Constructors

        /// <summary>
        /// Every field is built here and none is created lazily, so each property returns a
        /// non-null object from construction onward.
        /// </summary>
        public ChartViewInteractions()
        {
            _showRecogniaTooltip = new InteractionTrigger();
            _showMessageBox = new InteractionTrigger();
            _regenerateChart = new InteractionTrigger();
            _clearChart = new InteractionTrigger();
            _clearCustomCursors = new InteractionTrigger();
            _setCustomCursor = new InteractionTrigger();
            _plotObjects = new InteractionTrigger();
            _invalidateScrollInfo = new InteractionTrigger();
            _refreshHistory = new InteractionTrigger();
            _setBarSpacingForRange = new InteractionTrigger();
            _unlockEnforcedStartBar = new InteractionTrigger();
            _processStreamingTick = new InteractionTrigger();
            _scrollViewer = new InteractionTrigger();
            _connectChartToHistory = new InteractionTrigger();
            _print = new InteractionTrigger();

            _chartSettings = new InteractionRequest<IInteraction>();
            _saveCurrentView = new InteractionRequest<IInteraction>();
            _patternsAndEvents = new InteractionRequest<IInteraction>();
            _modifyStops= new InteractionRequest<IInteraction>();
            _modifySupportResistance = new InteractionRequest<IInteraction>();
            _saveAsImage = new InteractionRequest<IInteraction>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Most triggers are exposed as IInteractionTrigger, which hides the concrete
        /// InteractionTrigger members from callers outside this class.
        /// </summary>
        public IInteractionTrigger RegenerateChart
        {
            get { return _regenerateChart; }
        }

        public IInteractionTrigger ScrollViewer
        {
            get { return _scrollViewer; }
        }

        public IInteractionTrigger ConnectChartToHistory
        {
            get { return _connectChartToHistory; }
        }

        public IInteractionTrigger ClearChart
        {
            get { return _clearChart; }
        }
        public IInteractionTrigger ClearCustomCursors
        {
            get { return _clearCustomCursors; }
        }

        public IInteractionTrigger SetCustomCursor
        {
            get { return _setCustomCursor; }
        }

        public IInteractionTrigger PlotObjects
        {
            get { return _plotObjects; }
        }

        public IInteractionTrigger InvalidateScrollInfo
        {
            get { return _invalidateScrollInfo; }
        }

        public IInteractionTrigger RefreshHistory
        {
            get { return _refreshHistory; }
        }

        public IInteractionTrigger SetBarSpacingForRange
        {
            get { return _setBarSpacingForRange; }
        }

        public IInteractionTrigger UnlockEnforcedStartBar
        {
            get { return _unlockEnforcedStartBar; }
        }

        public IInteractionTrigger ProcessStreamingTick
        {
            get { return _processStreamingTick; }
        }

        public IInteractionTrigger Print
        {
            get { return _print; }
        }

        /// <summary>
        /// Request-style interactions are exposed with their concrete
        /// InteractionRequest&lt;IInteraction&gt; type rather than through an interface.
        /// </summary>
        public InteractionRequest<IInteraction> ChartSettings
        {
            get { return _chartSettings; }
        }

        public InteractionRequest<IInteraction> SaveCurrentView
        {
            get { return _saveCurrentView; }
        }

        public InteractionRequest<IInteraction> PatternsAndEvents
        {
            get { return _patternsAndEvents; }
        }

        public InteractionRequest<IInteraction> ModifyStops
        {
            get { return _modifyStops; }
        }

        public InteractionRequest<IInteraction> ModifySupportResistance
        {
            get { return _modifySupportResistance; }
        }

        /// <summary>
        /// Unlike the other triggers, ShowMessageBox and ShowRecogniaTooltip return the concrete
        /// InteractionTrigger type.
        /// </summary>
        public InteractionTrigger ShowMessageBox
        {
            get { return _showMessageBox; }
        }

        public InteractionTrigger ShowRecogniaTooltip
        {
            get { return _showRecogniaTooltip; }
        }

        public InteractionRequest<IInteraction> SaveAsImage
        {
            get { return _saveAsImage; }
        }

        #endregion
    }
}
