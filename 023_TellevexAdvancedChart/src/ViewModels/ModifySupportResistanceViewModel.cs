/*
 * Backs a dialog that edits the trading horizon of a set of trend lines while the chart previews
 * each choice. Assigning RecogniaTrendLines saves its current horizon, and each horizon command
 * writes the new value straight onto the trend lines and raises RegenerateChart. Apply keeps those
 * edits and closes, while Cancel restores the saved horizon, regenerates and closes.
 * RecogniaTrendLines must be set before the checked flags are read or a command runs.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.AdvancedChart.Models;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// NonShared creation gives every import its own instance, so each dialog keeps its own saved
    /// horizon.
    /// </summary>
    [Export(typeof(ModifySupportResistanceViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ModifySupportResistanceViewModel : ViewModelBase, IInteraction
    {
        #region Fields

        private RecogniaTrendLines _recogniaTrendLines;
        /// <summary>
        /// Horizon captured on assignment for Cancel to restore; later edits must not change it.
        /// </summary>
        private Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon _tradingHorizon;

        #endregion

        #region Constructor

        public ModifySupportResistanceViewModel()
        {
            ApplyCommand = new DelegateCommand(OnApply, CanApply);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);
            TradingHorizonCheckedCommand = new DelegateCommand<String>(OnTradingHorizonChanged);
            CloseWindow = new InteractionTrigger();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is used to close the Interaction window
        /// </summary>
        public InteractionTrigger CloseWindow { get; private set; }

        public RecogniaTrendLines RecogniaTrendLines
        {
            get { return _recogniaTrendLines; }
            set 
            { 
                if (_recogniaTrendLines != value)
                {
                    _recogniaTrendLines = value;
                    // Saved only when a different object is assigned, so reassigning the same
                    // instance keeps the earlier value; the value must not be null, since its
                    // horizon is read here.
                    _tradingHorizon = _recogniaTrendLines.TradingHorizon;
                    RaisePropertyChanged("RecogniaTrendLines");
                    RaisePropertyChanged("IsShortTermChecked");
                    RaisePropertyChanged("IsIntermediateTermChecked");
                    RaisePropertyChanged("IsLongTermChecked");
                }
            }
        }

        public Boolean IsShortTermChecked
        {
            // When the horizon is another value than Short, Intermediate or Long, all three flags
            // are false.
            get { return RecogniaTrendLines.TradingHorizon == Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon.Short; }
        }
        
        public Boolean IsIntermediateTermChecked
        {
            get { return RecogniaTrendLines.TradingHorizon == Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon.Intermediate; }
        }

        public Boolean IsLongTermChecked
        {
            get { return RecogniaTrendLines.TradingHorizon == Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon.Long; }
        }

        public DelegateCommand ApplyCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand<String> TradingHorizonCheckedCommand { get; private set; }

        /// <summary>
        /// When null, horizon changes and Cancel still update the trend lines, but no redraw is
        /// requested.
        /// </summary>
        public InteractionTrigger RegenerateChart { get; set; }
        #endregion

        #region Helper Methods

        private void OnApply()
        {
            // Changes were written to the trend lines as they were picked, so applying only
            // closes.
            CloseWindow.Raise();
        }

        private Boolean CanApply()
        {
            return true;
        }

        private void OnCancel()
        {
            if (_recogniaTrendLines != null)
            {
                _recogniaTrendLines.TradingHorizon = _tradingHorizon;

                if (RegenerateChart != null)
                {
                    RegenerateChart.Raise();
                }
            }

            CloseWindow.Raise();
        }

        private Boolean CanCancel()
        {
            return true;
        }
        
        private void OnTradingHorizonChanged(String horizon)
        {
            // Only an exact, case-sensitive member name passes, so the case-insensitive parse
            // below only sees known names; for example "Long" is applied, while "long" is ignored.
            if (!Enum.IsDefined(typeof(Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon), horizon))
            {
                return;
            }

            Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon tradingHorizon = (Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon)Enum.Parse(typeof(Tellevex.Ralrivik.Commons.Services.Recognia.RecogniaEventTradingHorizon), horizon, true);
            RecogniaTrendLines.TradingHorizon = tradingHorizon;
            
            // The derived flags read the horizon just changed, so bound views must re-read them.
            RaisePropertyChanged("IsShortTermChecked");
            RaisePropertyChanged("IsIntermediateTermChecked");
            RaisePropertyChanged("IsLongTermChecked");
                        
            if (RegenerateChart != null)
            {
                RegenerateChart.Raise();
            }
        }

        #endregion
    }
}
