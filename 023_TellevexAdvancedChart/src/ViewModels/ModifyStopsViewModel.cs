namespace Tellevex.AdvancedChart.ViewModels
{
    using Tellevex.AdvancedChart.Common.Models;
    using Tellevex.AdvancedChart.Enums;
    using Tellevex.AdvancedChart.Models;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Interactivity;
    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
    using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
    using Tellevex.Ralrivik.Commons.Services.Recognia;
    using System.ComponentModel.Composition;

    /// <summary>
    /// This class implements chart ModifyStopView.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ModifyStopsViewModel))]
    public class ModifyStopsViewModel : ViewModelBase, IInteraction
    {
        #region Private fields

        private RecogniaTrendLines _recogniaTrendLines;
        private RecogniaStopPlacement _stopPlacement;
        private RecogniaStopRiskFactor _riskFactor;

        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ModifyStopsViewModel()
        {
            // Both commands are always enabled.
            ApplyCommand = new DelegateCommand(OnApply, CanApply);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);
            PlacementCheckedCommand = new DelegateCommand<string>(OnPlacementChanged);
            DistanceCheckedCommand = new DelegateCommand<string>(OnDistanceChanged);

            CloseWindow = new InteractionTrigger();
        }

        #region Properties
        /// <summary>
        /// Gets CloseWindow
        /// </summary>
        public InteractionTrigger CloseWindow { get; private set; }

        /// <summary>
        /// Gets or sets the Recognia trend lines.
        /// </summary>
        public RecogniaTrendLines RecogniaTrendLines
        {
            get
            {
                return this._recogniaTrendLines;
            }
            set
            {
                if (this._recogniaTrendLines != value)
                {
                    this._recogniaTrendLines = value;

                    // Snapshots the values at assignment for OnCancel to restore. Assigning null
                    // would throw here.
                    _stopPlacement = _recogniaTrendLines.StopPlacement;

                    _riskFactor = _recogniaTrendLines.StopRiskFactor;
                    // The checked flags are all derived from the trend-line object, so every one
                    // of them is re-raised.
                    this.RaisePropertyChanged("RecogniaTrendLines");
                    this.RaisePropertyChanged("IsBelowChecked");
                    this.RaisePropertyChanged("IsAboveChecked");
                    this.RaisePropertyChanged("IsTightChecked");
                    this.RaisePropertyChanged("IsMediumChecked");
                    this.RaisePropertyChanged("IsLooseChecked");
                }
            }
        }

        /// <summary>
        /// Gets or sets the apply command.
        /// </summary>
        /// <value>The apply command.</value>
        public DelegateCommand ApplyCommand { get; private set; }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ModifyStopsViewModel"/> is below checked.
        /// </summary>
        /// <value><c>true</c> if below selected; otherwise, <c>false</c>.</value>
        public bool IsBelowChecked
        {
            // These getters assume RecogniaTrendLines has been set; they throw while it is null.
            get { return this.RecogniaTrendLines.StopPlacement == RecogniaStopPlacement.Below; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ModifyStopsViewModel"/> is above checked.
        /// </summary>
        /// <value><c>true</c> if above selected; otherwise, <c>false</c>.</value>
        public bool IsAboveChecked
        {
            get { return this.RecogniaTrendLines.StopPlacement == RecogniaStopPlacement.Above; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ModifyStopsViewModel"/> is tight checked.
        /// </summary>
        /// <value><c>true</c> if tight selected; otherwise, <c>false</c>.</value>
        public bool IsTightChecked
        {
            get { return this.RecogniaTrendLines.StopRiskFactor == RecogniaStopRiskFactor.Tight; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ModifyStopsViewModel"/> is medium checked.
        /// </summary>
        /// <value><c>true</c> if medium selected; otherwise, <c>false</c>.</value>
        public bool IsMediumChecked
        {
            get { return this.RecogniaTrendLines.StopRiskFactor == RecogniaStopRiskFactor.Medium; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ModifyStopsViewModel"/> is loose checked.
        /// </summary>
        /// <value><c>true</c> if loose selected; otherwise, <c>false</c>.</value>
        public bool IsLooseChecked
        {
            get { return this.RecogniaTrendLines.StopRiskFactor == RecogniaStopRiskFactor.Loose; }
        }

        /// <summary>
        /// Gets or sets the placement checked command.
        /// </summary>
        /// <value>The placement checked command.</value>
        public DelegateCommand<string> PlacementCheckedCommand { get; private set; }

        /// <summary>
        /// Gets or sets the distance checked command.
        /// </summary>
        /// <value>The distance checked command.</value>
        public DelegateCommand<string> DistanceCheckedCommand { get; private set; }

        /// <summary>
        /// Gets or sets the InteractionTrigger event which sends the request to regenerate the chart.
        /// </summary>
        public InteractionTrigger RegenerateChart { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when okay button is clicked.
        /// </summary>
        private void OnApply()
        {
            // Changes were already applied as they were made, so closing is enough.
            this.CloseWindow.Raise();
        }

        /// <summary>
        /// Determines whether [can apply].
        /// </summary>
        /// <returns>true if apply button is enabled, false otherwise.</returns>
        private bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// Called when cancel button is clicked.
        /// </summary>
        private void OnCancel()
        {
            // Without trend lines there is nothing to restore, and cancel just closes.
            if (this._recogniaTrendLines != null)
            {
                // Edits were applied live, so cancel puts back the values captured when the trend
                // lines were assigned.
                this._recogniaTrendLines.StopRiskFactor = _riskFactor;
                this._recogniaTrendLines.StopPlacement = _stopPlacement;

                if (this.RegenerateChart != null)
                {
                    // Redraws so the restored stops are shown before the window closes.
                    this.RegenerateChart.Raise();
                }
            }

            this.CloseWindow.Raise();
        }

        /// <summary>
        /// Determines whether [can cancel].
        /// </summary>
        /// <returns>true if cancel button is enabled, false otherwise.</returns>
        private bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// Called when placement changed.
        /// </summary>
        /// <param name="placement">The placement.</param>
        private void OnPlacementChanged(string placement)
        {
            // Unrecognised strings are ignored, and nothing is redrawn.
            if (!System.Enum.IsDefined(typeof(RecogniaStopPlacement), placement))
            {
                return;
            }

            RecogniaStopPlacement stopPlacement = (RecogniaStopPlacement)System.Enum.Parse(typeof(RecogniaStopPlacement), placement, true);

            // Applied immediately as a live preview. Apply only closes the window, and Cancel
            // reverts.
            this.RecogniaTrendLines.StopPlacement = stopPlacement;

            // Only the placement flags can change here.
            RaisePropertyChanged("IsBelowChecked");
            RaisePropertyChanged("IsAboveChecked");

            if (this.RegenerateChart != null)
            {
                this.RegenerateChart.Raise();
            }
        }

        /// <summary>
        /// Called when distance changed.
        /// </summary>
        /// <param name="distance">The distance.</param>
        private void OnDistanceChanged(string distance)
        {
            if (!System.Enum.IsDefined(typeof(RecogniaStopRiskFactor), distance))
            {
                return;
            }

            RecogniaStopRiskFactor riskFactor = (RecogniaStopRiskFactor)System.Enum.Parse(typeof(RecogniaStopRiskFactor), distance, true);

            // Applied immediately as a live preview, the same way as placement.
            this.RecogniaTrendLines.StopRiskFactor = riskFactor;
            // Only the distance flags can change here.
            RaisePropertyChanged("IsTightChecked");
            RaisePropertyChanged("IsMediumChecked");
            RaisePropertyChanged("IsLooseChecked");

            if (this.RegenerateChart != null)
            {
                this.RegenerateChart.Raise();
            }
        }
        #endregion
    }
}
