namespace Tellevex.AdvancedChart.ViewModels
{
    using Tellevex.AdvancedChart.Common.Models;
    using Tellevex.AdvancedChart.Subjects;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Interactivity;
    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
    using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
    using Tellevex.Ralrivik.Commons.Reactive;
    using Tellevex.WealthLab.Chart.Enums;
    using Tellevex.WealthLab.Chart.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Chart Settings viewmodel class
    /// </summary>
    [Export(typeof(ChartSettingsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ChartSettingsViewModel : ViewModelValidationBase, IInteraction
    {
        #region Fields

        private ChartSettings _oldSettings = null;
        private string _dualAxisTagValue;
        private string _linearAxisTagValue;
        private string _logAxisTagValue;
        private string _percentAxisTagValue;
        private bool _isDualAxisVisible;
        private bool _isLinearAxisVisible;
        private bool _isLogAxisVisible;
        private bool _isPercentAxisVisible;
        private ChartSettings _chartSettings;
        private bool _isVersionVisible = false;
        private ChartStylesModel _chartStyleModel;
        private bool _isShowTabsVisible;

        #endregion

        #region Contructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static ChartSettingsViewModel()
        {
            // Static, so the style list and colours are shared by every instance.
            ChartStylesModels = new ChartStylesModelCollection();

            ChartBarBrushes = new List<Color>() { Colors.Green, Colors.Blue, Colors.Red, Colors.Black, Colors.Brown, Colors.DarkGray, Colors.White };
        }

        /// <summary>
        /// Initializes a new instance of the ChartSettingsViewModel class.
        /// </summary>
        public ChartSettingsViewModel()
        {
            // Tag values are the enum names. They come back through PricingAxisCheckedCommand and
            // must parse as ScaleModeType.
            _dualAxisTagValue = ScaleModeType.DualAxis.ToString();
            _linearAxisTagValue = ScaleModeType.LinearAxis.ToString();
            _logAxisTagValue = ScaleModeType.LogAxis.ToString();
            _percentAxisTagValue = ScaleModeType.PercentAxis.ToString();

            _isLinearAxisVisible = true;
            _isLogAxisVisible = true;
            _isDualAxisVisible = false;
            _isPercentAxisVisible = false;
            _isVersionVisible = false;
            _isShowTabsVisible = true;
            this.CurrentViewState = new Preference();
            this._oldSettings = new ChartSettings();

            // Aliases the live settings object, so edits in the dialog take effect immediately.
            // OnCancel restores them from _oldSettings.
            this.ChartSettings = this.CurrentViewState.ChartSettings;

            PricingAxisCheckedCommand = new DelegateCommand<string>(OnPricingAxisChecked);

            CloseWindow = new InteractionTrigger();

            _isShowPriceVolumeDistributionTemp = false;
            _isShowVolumeTemp = true;
            _isShowExtendedHoursTemp = false;
        }

        bool _isShowPriceVolumeDistributionTemp;
        bool _isShowVolumeTemp;
        bool _isShowExtendedHoursTemp;

        #endregion

        #region Methods

        /// <summary>
        /// Initialize the view with default settings
        /// </summary>
        public void InitializeChartSettings()
        {
            if (this.CurrentViewState == null)
            {
                this.CurrentViewState = new Preference();
            }

            // The snapshot must be a copy, because ChartSettings below is the live object and is
            // edited in place.
            this._oldSettings = new ChartSettings(this.CurrentViewState.ChartSettings);
            this.ChartSettings = this.CurrentViewState.ChartSettings;

            // if more than 1 indicator pane, enable dual, percent
            bool comparisonActive = this.IsComparisonActive();
            // Linear and log are offered only without comparisons. Percent and dual are offered
            // only with them.
            this.IsLinearAxisVisible = !comparisonActive;
            this.IsLogAxisVisible = !comparisonActive;
            this.IsPercentAxisVisible = comparisonActive;
            this.IsDualAxisVisible = comparisonActive;

            // Coerces the stored axis into the allowed set. Example: a saved LogAxis with a
            // comparison active becomes PercentAxis, and a saved DualAxis without comparisons
            // becomes LinearAxis.
            if (comparisonActive)  		// if comparison is active, it can only be %, dual
            {
                if (this.ChartSettings.PricingAxis != ScaleModeType.PercentAxis &&
                    this.ChartSettings.PricingAxis != ScaleModeType.DualAxis)
                {
                    this.ChartSettings.PricingAxis = ScaleModeType.PercentAxis;
                }
            }
            else
            {
                if (this.ChartSettings.PricingAxis != ScaleModeType.LinearAxis &&
                    this.ChartSettings.PricingAxis != ScaleModeType.LogAxis)
                {
                    this.ChartSettings.PricingAxis = ScaleModeType.LinearAxis;
                }
            }

            // The service is injected by MEF, and publishing is skipped when it has not been
            // composed.
            if (this.SubjectSubscriptionService != null)
            {
                this.SubjectSubscriptionService.Publish(new ChartVersionSubject { ChartVersion = ChartVersion });
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets ChartVersion
        /// </summary>
        public static string ChartVersion
        {
            get
            {
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string fullname = assembly.FullName.Split(new char[] { ',' })[1];
                    string version = fullname.Split(new char[] { '=' })[1];
                    return version;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets ChartBarBrushes
        /// </summary>
        public static List<Color> ChartBarBrushes { get; set; }

        /// <summary>
        /// Gets or sets ChartStylesModels
        /// </summary>
        public static ChartStylesModelCollection ChartStylesModels { get; set; }

        /// <summary>
        /// Gets CloseWindow
        /// </summary>
        public InteractionTrigger CloseWindow { get; private set; }

        /// <summary>
        /// Gets or sets the subject subscription service.
        /// </summary>
        /// <value>The subject subscription service.</value>
        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        /// <summary>
        /// Gets or sets IsLinearAxisVisible
        /// </summary>
        public bool IsLinearAxisVisible
        {
            get
            {
                return _isLinearAxisVisible;
            }
            set
            {
                if (_isLinearAxisVisible != value)
                {
                    _isLinearAxisVisible = value;
                    RaisePropertyChanged("IsLinearAxisVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets IsShowTabsVisible
        /// </summary>
        public bool IsShowTabsVisible
        {
            get
            {
                return _isShowTabsVisible;
            }
            set
            {
                if (_isShowTabsVisible != value)
                {
                    _isShowTabsVisible = value;
                    RaisePropertyChanged("IsShowTabsVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets IsLogAxisVisible
        /// </summary>
        public bool IsLogAxisVisible
        {
            get
            {
                return _isLogAxisVisible;
            }
            set
            {
                if (_isLogAxisVisible != value)
                {
                    _isLogAxisVisible = value;
                    RaisePropertyChanged("IsLogAxisVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets IsPercentAxisVisible
        /// </summary>
        public bool IsPercentAxisVisible
        {
            get
            {
                return _isPercentAxisVisible;
            }
            set
            {
                if (_isPercentAxisVisible != value)
                {
                    _isPercentAxisVisible = value;
                    RaisePropertyChanged("IsPercentAxisVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets IsDualAxisVisible
        /// </summary>
        public bool IsDualAxisVisible
        {
            get
            {
                return _isDualAxisVisible;
            }
            set
            {
                if (_isDualAxisVisible != value)
                {
                    _isDualAxisVisible = value;
                    RaisePropertyChanged("IsDualAxisVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets DualAxisTagValue
        /// </summary>
        public string DualAxisTagValue
        {
            get
            {
                return _dualAxisTagValue;
            }
            set
            {
                _dualAxisTagValue = value;
                RaisePropertyChanged("DualAxisTagValue");
            }
        }

        /// <summary>
        /// Gets or sets LinearAxisTagValue
        /// </summary>
        public string LinearAxisTagValue
        {
            get
            {
                return _linearAxisTagValue;
            }
            set
            {
                _linearAxisTagValue = value;
                RaisePropertyChanged("LinearAxisTagValue");
            }
        }


        /// <summary>
        /// Gets or sets PercentAxisTagValue
        /// </summary>
        public string PercentAxisTagValue
        {
            get
            {
                return _percentAxisTagValue;
            }
            set
            {
                _percentAxisTagValue = value;
                RaisePropertyChanged("PercentAxisTagValue");
            }
        }

        /// <summary>
        /// Gets or sets LogAxisTagValue
        /// </summary>
        public string LogAxisTagValue
        {
            get
            {
                return _logAxisTagValue;
            }
            set
            {
                _logAxisTagValue = value;
                RaisePropertyChanged("LogAxisTagValue");
            }
        }

        /// <summary>
        /// Gets or sets IsVersionVisible
        /// </summary>
        public bool IsVersionVisible
        {
            get
            {
                return this._isVersionVisible;
            }
            set
            {
                if (this._isVersionVisible != value)
                {
                    this._isVersionVisible = value;
                    this.RaisePropertyChanged("IsVersionVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the chart settings.
        /// </summary>
        /// <value>The chart settings.</value>
        public ChartSettings ChartSettings
        {
            get
            {
                return this._chartSettings;
            }

            set
            {
                if (this._chartSettings != value)
                {
                    this._chartSettings = value;
                    this.RaisePropertyChanged("ChartSettings");

                    if (this._chartSettings != null)
                    {
                        // If Find returns null, the ChartStyleModel setter ignores it and the
                        // previous style model stays.
                        this.ChartStyleModel = ChartSettingsViewModel.ChartStylesModels.Find(this._chartSettings.ChartStyleName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Chart style
        /// </summary>
        public ChartStylesModel ChartStyleModel
        {
            get
            {
                return this._chartStyleModel;
            }

            set
            {
                if ((value != null) && (this._chartStyleModel != value))
                {
                    this._chartStyleModel = value;
                    this.RaisePropertyChanged("ChartStyleModel");
                    // Writes the chosen style name back so the settings and the selected model
                    // stay in sync.
                    this.ChartSettings.ChartStyleName = this._chartStyleModel.Name;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current state of the view.
        /// </summary>
        /// <value>The state of the view.</value>
        public Preference CurrentViewState { get; set; }

        /// <summary>
        /// Gets or sets IndicatorManager
        /// </summary>
        public IndicatorManager IndicatorManager { get; set; }

        /// <summary>
        /// Gets or sets the commmand to process when keydown is fired over the Grid Lines
        /// </summary>
        public DelegateCommand<KeyEventArgs> GridLinesKeyDownCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to process when keydown is fired over the watermark opacity.
        /// </summary>
        /// <value>The watermark opacity key down command.</value>
        public DelegateCommand<KeyEventArgs> WatermarkOpacityKeyDownCommand { get; set; }

        /// <summary>
        /// Gets or sets pricing axis checked command
        /// </summary>
        public DelegateCommand<string> PricingAxisCheckedCommand { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Restores the previous settings and closes the window
        /// </summary>
        public void OnCancel()
        {
            // Restores in place rather than swapping the object, so everything holding the
            // reference sees the restored values.
            this.CurrentViewState.ChartSettings.CopyFrom(this._oldSettings);
            this.CloseWindow.Raise();
        }

        /// <summary>
        /// Closes the window keeping the current settings
        /// </summary>
        public void OnApply()
        {
            // Edits were applied live, so closing is all Apply needs to do.
            this.CloseWindow.Raise();
        }

        public void OnMouseMoveOnVersionArea()
        {
            // The version is shown only while Shift is held as the mouse moves over the area.
            this.IsVersionVisible = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
        }

        public void OnMouseLeaveVersionArea()
        {
            this.IsVersionVisible = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when grid lines keydown fired
        /// </summary>
        /// <param name="e">KeyEventArgs parameter</param>
        private void OnGridLinesKeyDown(KeyEventArgs e)
        {
            //Returns without handling the event. This will allow keydown event to occur as normal.
        }

        /// <summary>
        /// Called when watermark opacity keydown fired
        /// </summary>
        /// <param name="e">KeyEventArgs parameter</param>
        private void OnWatermarkOpacityKeyDown(KeyEventArgs e)
        {
            //Returns without handling the event. This will allow keydown event to occur as normal.
        }

        /// <summary>
        /// Handles OnPricingAxisChecked event.
        /// </summary>
        /// <param name="axis"></param>
        private void OnPricingAxisChecked(string axis)
        {
            // An unrecognised tag is ignored, and the axis stays unchanged.
            if (!Enum.IsDefined(typeof(ScaleModeType), axis))
            {
                return;
            }

            ScaleModeType newPricingAxis = (ScaleModeType)Enum.Parse(typeof(ScaleModeType), axis, true);

            // After InitializeChartSettings this is the same object as ChartSettings.
            CurrentViewState.ChartSettings.PricingAxis = newPricingAxis;
        }

        /// <summary>
        /// Determines whether comparison is active.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if is comparison active; otherwise, <c>false</c>.
        /// </returns>
        private bool IsComparisonActive()
        {
            // Without an indicator manager, the chart is treated as having no comparisons.
            if (this.IndicatorManager == null)
            {
                return false;
            }

            // There's a comparison indicator
            if (this.IndicatorManager.ComparisonList.Count() > 0)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
