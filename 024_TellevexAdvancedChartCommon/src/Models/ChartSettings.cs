using Tellevex.Ralrivik.Commons;
using Tellevex.WealthLab.Chart.Enums;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Tellevex.AdvancedChart.Common.Models
{
    /// <summary>
    /// Many of the properties in this class have a corresponding static property in the ChartStyles
    /// class that returns the appropriate value to use when setting the properties of a PriceChart.
    /// </summary>
    public class ChartSettings : ObservableObject
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSettings"/> class.
        /// </summary>
        public ChartSettings()
        {
            // A new instance starts with the default style (OHLC), a linear price axis, volume and
            // watermark shown, green up bars, red down bars, half-opacity grid lines and
            // watermark, and point-and-figure sizing of a box size of 1.0 with a 3-box reversal.
            _chartStyleName = ChartStylesModelCollection.DefaultChartStyleName;
            _pricingAxis = ScaleModeType.Linear;
            _extendedHours = false;
            _watermark = true;
            _volume = true;
            _previousClose = false;
            _priceVolumeDistribution = false;
            _showChartTabs = true;
            _downBarsBrush = Colors.Red;
            _upBarsBrush = Colors.Green;
            _gridLineOpacity = 0.5;
            _watermarkOpacity = 0.5;
            _pnfBoxSize = 1.0;
            _pnfReversalBoxes = 3;
        }

        /// <summary>
        /// Starts from the defaults and then copies the source over them, so a null source leaves a
        /// plain default instance.
        /// </summary>
        public ChartSettings(ChartSettings src) : this()
        {
            CopyFrom(src);
        }
        #endregion

        #region Chart Style
        private string _chartStyleName;
        /// <summary>
        /// Gets or sets the name of the ChartStyle of the mutual fund chart.
        /// </summary>
        /// <value>The name of the ChartStyle.</value>
        public string ChartStyleName
        {
            get { return _chartStyleName; }
            set
            {
                // Names outside the known catalogue are dropped without an error, so the current
                // style is kept. This includes null, and old lower-case names that have not yet
                // passed through ConvertToNewStyleName.
                if ((_chartStyleName != value) && ChartStylesModelCollection.IsChartStyleNameValid(value))
                {
                    // We don't support PnF Chart currently. If the saved chart style is PnF Chart for mutual fund, switch it to the default one.
                    if (value == ChartStylesModelCollection.PnFChartStyleName)
                    {
                        // The point-and-figure name passes validation but is stored as the default
                        // style instead. Setting it on an instance whose style is already the
                        // default therefore leaves the field unchanged but still raises the
                        // notifications below.
                        value = ChartStylesModelCollection.DefaultChartStyleName;
                    }

                    _chartStyleName = value;
                    RaisePropertyChanged("ChartStyleName");
                    // IsPnFChart is computed from ChartStyleName, so it has to be raised here for
                    // bindings to re-read it.
                    RaisePropertyChanged("IsPnFChart");
                }
            }
        }
        #endregion

        #region Pricing Axis Selection
        private ScaleModeType _pricingAxis;
        public ScaleModeType PricingAxis
        {
            get { return _pricingAxis; }
            set
            {
                if (_pricingAxis != value)
                {
                    // The previous mode is kept so that the toolbar button that was checked is
                    // also told to refresh to unchecked.
                    var oldPricingAxis = _pricingAxis;
                    _pricingAxis = value;

                    RaisePropertyChanged("PricingAxis");

                    // The old mode is raised first and the new one second, so exactly the two
                    // affected toolbar bindings re-evaluate. For example, a change from Linear to
                    // Percent raises IsLinearAxisChecked and then IsPercentAxisChecked.
                    RaisePricingAxisCheckedPropertyChanged(oldPricingAxis);
                    RaisePricingAxisCheckedPropertyChanged(_pricingAxis);
                }
            }
        }

        // The 4 IsXXXAxisChecked properties will only be used in the data binding for the corresponding toolbar buttons.
        [XmlIgnore]
        public bool IsLinearAxisChecked
        {
            get { return _pricingAxis == ScaleModeType.Linear; }
            set
            {
                // Setting this to false is ignored, so a toggle button cannot leave the axis with
                // no mode. Only choosing a different mode clears it.
                if (value && (_pricingAxis != ScaleModeType.Linear))
                {
                    PricingAxis = ScaleModeType.Linear;
                }
            }
        }

        [XmlIgnore]
        public bool IsLogAxisChecked
        {
            get { return _pricingAxis == ScaleModeType.Logarithmic; }
            set
            {
                // As with the linear button, false is ignored. Only a true value switches the
                // mode.
                if (value && (_pricingAxis != ScaleModeType.Logarithmic))
                {
                    PricingAxis = ScaleModeType.Logarithmic;
                }
            }
        }

        [XmlIgnore]
        public bool IsPercentAxisChecked
        {
            get { return _pricingAxis == ScaleModeType.Percent; }
            set
            {
                // As with the linear button, false is ignored. Only a true value switches the
                // mode.
                if (value && (_pricingAxis != ScaleModeType.Percent))
                {
                    PricingAxis = ScaleModeType.Percent;
                }
            }
        }

        [XmlIgnore]
        public bool IsDualAxisChecked
        {
            get { return _pricingAxis == ScaleModeType.LinearLog; }
            set
            {
                // The dual axis maps to ScaleModeType.LinearLog. As with the other buttons, false
                // is ignored.
                if (value && (_pricingAxis != ScaleModeType.LinearLog))
                {
                    PricingAxis = ScaleModeType.LinearLog;
                }
            }
        }
        #endregion

        #region Extended Hours
        private bool _extendedHours;

        /// <summary>
        /// Gets or sets a value indicating whether to [include extended hours].
        /// </summary>
        /// <value><c>true</c> if [include extended hours]; otherwise, <c>false</c>.</value>
        public bool ShowExtendedHours
        {
            get { return _extendedHours; }
            set
            {
                if (_extendedHours != value)
                {
                    _extendedHours = value;
                    RaisePropertyChanged("ShowExtendedHours");
                }
            }
        }
        #endregion

        #region Watermark
        private bool _watermark;
        public bool ShowWatermark
        {
            get { return _watermark; }
            set
            {
                if (_watermark != value)
                {
                    _watermark = value;
                    RaisePropertyChanged("ShowWatermark");
                }
            }
        }
       
        #endregion

        #region Volume
        private bool _volume;
        /// <summary>
        /// Gets or sets a value indicating whether to [display volume on the chart].
        /// </summary>
        /// <value><c>true</c> if [display volume on the chart]; otherwise, <c>false</c>.</value>
        public bool ShowVolume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    RaisePropertyChanged("ShowVolume");
                }
            }
        }
        #endregion

        #region Previous Close
        private bool _previousClose;
        /// <summary>
        /// Gets or sets a value indicating whether to [display previous close].
        /// </summary>
        /// <value><c>true</c> if [display previous close]; otherwise, <c>false</c>.</value>
        public bool ShowPreviousClose
        {
            get { return _previousClose; }
            set
            {
                if (_previousClose != value)
                {
                    _previousClose = value;
                    RaisePropertyChanged("ShowPreviousClose");
                }
            }
        }
        #endregion

        #region Volume Distribution Profile
        private bool _priceVolumeDistribution;

        /// <summary>
        /// Gets or sets a value indicating whether to [display tick marks representing the number/percentage of shares traded at each price level].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [display tick marks price volume distribution]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPriceVolumeDistribution
        {
            get { return _priceVolumeDistribution; }
            set
            {
                if (_priceVolumeDistribution != value)
                {
                    _priceVolumeDistribution = value;
                    RaisePropertyChanged("ShowPriceVolumeDistribution");
                }
            }
        }
        #endregion

        #region Chart Tabs
        private bool _showChartTabs;
        /// <summary>
        /// This value is not written to XML, so after deserialization it stays at the constructor
        /// default of true. CopyFrom still copies it between instances.
        /// </summary>
        [XmlIgnore]
        public bool ShowChartTabs
        {
            get { return _showChartTabs; }
            set
            {
                if (_showChartTabs != value)
                {
                    _showChartTabs = value;
                    RaisePropertyChanged("ShowChartTabs");
                }
            }
        }
        #endregion

        #region Data Colors
        /// <summary>
        /// This is stored as a Color despite the Brush name. The caller has to build a brush from
        /// it.
        /// </summary>
        private Color _upBarsBrush;
        /// <summary>
        /// Gets or sets the brush to use when painting price bars whose closing price is greater than or equal to the opening price.
        /// </summary>
        /// <value>The brush.</value>
        public Color UpBarsBrush
        {
            get { return _upBarsBrush; }
            set
            {
                if (_upBarsBrush != value)
                {
                    _upBarsBrush = value;
                    RaisePropertyChanged("UpBarsBrush");
                }
            }
        }

        private Color _downBarsBrush;
        /// <summary>
        /// Gets or sets the brush to use when painting price bars whose closing price is less than the opening price.
        /// </summary>
        /// <value>The brush.</value>
        public Color DownBarsBrush
        {
            get { return _downBarsBrush; }
            set
            {
                if (_downBarsBrush != value)
                {
                    _downBarsBrush = value;
                    RaisePropertyChanged("DownBarsBrush");
                }
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// This takes an opacity value. The setter applies no range check, so the caller has to
        /// keep the value within the range the chart accepts.
        /// </summary>
        private double _gridLineOpacity;
        /// <summary>
        /// Gets or sets the opacity of the line that separates the gridareas of panes of the chart.
        /// </summary>
        /// <value>The opacity of the line that separates the gridareas of panes of the chart.</value>
        public double GridLineOpacity
        {
            get { return _gridLineOpacity; }
            set
            {
                if (_gridLineOpacity != value)
                {
                    _gridLineOpacity = value;
                    RaisePropertyChanged("GridLineOpacity");
                }
            }
        }

        private double _watermarkOpacity;
        /// <summary>
        /// Gets or sets the opacity of the watermark displayed in the instrument pane when the PriceChart is showing the chart for an instrument.
        /// </summary>
        /// <value>The opacity of the watermark displayed in the instrument pane when the PriceChart is showing the chart for an instrument.</value>
        public double WatermarkOpacity
        {
            get { return _watermarkOpacity; }
            set
            {
                if (_watermarkOpacity != value)
                {
                    _watermarkOpacity = value;
                    RaisePropertyChanged("WatermarkOpacity");
                }
            }
        }
        #endregion

        #region PnF

        /// <summary>
        /// This is derived and not stored, so it is excluded from XML and raised from the
        /// ChartStyleName setter.
        /// </summary>
        [XmlIgnore]
        public bool IsPnFChart { get { return ChartStyleName == ChartStylesModelCollection.PnFChartStyleName; } }

        /// <summary>
        /// The setter applies no validation, so zero or negative sizes are stored as given.
        /// </summary>
        private double _pnfBoxSize;
        public double PnFBoxSize
        {
            get { return _pnfBoxSize; }
            set
            {
                if (_pnfBoxSize != value)
                {
                    _pnfBoxSize = value;
                    RaisePropertyChanged("PnFBoxSize");
                }
            }
        }

        private int _pnfReversalBoxes;
        public int PnFReversalBoxes
        {
            get { return _pnfReversalBoxes; }
            set
            {
                if (_pnfReversalBoxes != value)
                {
                    _pnfReversalBoxes = value;
                    RaisePropertyChanged("PnFReversalBoxes");
                }
            }
        }

        #endregion

        /// <summary>
        /// Each property is assigned through its setter, so change notifications fire only for the
        /// values that differ. The style name also passes through the same validation and
        /// point-and-figure substitution as the setter.
        /// </summary>
        public void CopyFrom(ChartSettings src)
        {
            // A null source is ignored and leaves every current value as it is.
            if (src == null)
                return;

            ChartStyleName = src.ChartStyleName;
            PricingAxis = src.PricingAxis;
            ShowExtendedHours = src.ShowExtendedHours;
            ShowWatermark = src.ShowWatermark;
            ShowVolume = src.ShowVolume;
            ShowPreviousClose = src.ShowPreviousClose;
            ShowPriceVolumeDistribution = src.ShowPriceVolumeDistribution;
            UpBarsBrush = src.UpBarsBrush;
            DownBarsBrush = src.DownBarsBrush;
            GridLineOpacity = src.GridLineOpacity;
            WatermarkOpacity = src.WatermarkOpacity;
            ShowChartTabs = src.ShowChartTabs;
            PnFBoxSize = src.PnFBoxSize;
            PnFReversalBoxes = src.PnFReversalBoxes;
        }

        #region Private Helpers
        /// <summary>
        /// Raises the IsXXXAxisChecked property that matches the given mode. A mode with no case
        /// here raises nothing.
        /// </summary>
        private void RaisePricingAxisCheckedPropertyChanged(ScaleModeType scaleMode)
        {
            switch (scaleMode)
            {
                case ScaleModeType.Linear:
                    RaisePropertyChanged("IsLinearAxisChecked");
                    break;

                case ScaleModeType.Logarithmic:
                    RaisePropertyChanged("IsLogAxisChecked");
                    break;

                case ScaleModeType.LinearLog:
                    RaisePropertyChanged("IsDualAxisChecked");
                    break;

                case ScaleModeType.Percent:
                    RaisePropertyChanged("IsPercentAxisChecked");
                    break;
            }
        }
        #endregion
    }
}
