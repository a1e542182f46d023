namespace Tellevex.WealthLab.Chart.UserControls {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Windows.Threading;
	using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
	using Tellevex.WealthLab.Chart.Contracts;
	using Tellevex.WealthLab.Chart.Events;
	using Tellevex.WealthLab.Chart.Models;
	using Tellevex.WealthLab.Indicators;
	using Tellevex.WealthLab.Models;
	using Point = System.Windows.Point;
	using Rectangle = System.Windows.Shapes.Rectangle;
	/// <summary>
	/// Interaction logic for Chart.xaml
	/// </summary>
	public partial class Chart : UserControl, IChartHost {
		#region Constants

		/// <summary>
		/// This is a public const, so its value is compiled into any other assembly that reads it.
		/// Changing it only affects those assemblies once they are rebuilt.
		/// </summary>
		public const int PixelSensitivity = 4;
		/// <summary>
		/// This private constant hides the inherited FrameworkElement.MinHeight. Inside this class
		/// a bare MinHeight means the constant 22, not the layout property, so use base.MinHeight
		/// or this.GetValue(MinHeightProperty) to reach the real property.
		/// </summary>
		private const double MinHeight = 22;

		/// <summary>
		/// The point-and-figure caption is built in the order Scale, Box Size, Reversal Size. The
		/// second and third labels begin with ", " so that they separate themselves from the value
		/// before them.
		/// </summary>
		private const string PnFScaleLabel = "Scale:";
		private const string PnFBoxSizeLabel = ", Box Size ";
		private const string PnFReversalBoxesLabel = ", Reversal Size ";
		/// <summary>
		/// These abbreviated forms mirror the three full labels above, one for one. Keep the two
		/// sets in the same order, with the same leading ", " on the second and third entries, so
		/// that switching between full and abbreviated labels keeps the same caption layout.
		/// </summary>
		private const string PnFScaleAbbreviatedLabel = "S:";
		private const string PnFBoxSizeAbbreviatedLabel = ", B ";
		private const string PnFReversalBoxesAbbreviatedLabel = ", R ";
		/// <summary>
		/// The tick interval for the streaming refresh timer (ms).
		/// </summary>
		private const int StreamingRefreshInterval = 500;
		#endregion

		#region Private Fields
		/// <summary>
		/// This stays null until point-and-figure bars are assigned, so check it for null before
		/// use.
		/// </summary>
		private PnFBars _pnfBars;
		/// <summary>
		/// This defaults to 0 until it is set.
		/// </summary>
		private int _pnfOffSet;
		/// <summary>
		/// This is a re-entrancy flag, false by default, covering the time the price pane is being
		/// created.
		/// </summary>
		private bool _isCreatingPricePane;
		/// <summary>
		/// DispatcherTimer raises Tick on the dispatcher thread that created it, so its handler can
		/// touch visual elements directly. The field stays null until the timer is created.
		/// </summary>
		private DispatcherTimer _streamingRefreshTimer;
		/// <summary>
		/// This request flag defaults to false. Setting it records that a regenerate is wanted,
		/// separately from doing one straight away.
		/// </summary>
		private bool _streamingRegenerateRequested;
		#endregion Private Fields

		#region Constructors

		#region DependencyProperties

		/// <summary>
		/// The drawing objects property
		/// </summary>
		public static readonly DependencyProperty DrawingObjectsProperty = DependencyProperty.Register("DrawingObjects", typeof(DrawingObjectManager), typeof(Chart), new PropertyMetadata(null, OnDrawingObjectsChanged));
		/// <summary>
		/// The watermark scale property
		/// </summary>
		public static readonly DependencyProperty WatermarkScaleProperty = DependencyProperty.Register("WatermarkScale", typeof(double), typeof(Chart), new PropertyMetadata(1d, OnWatermarkScaleChanged));
		/// <summary>
		/// The chart actual width property
		/// </summary>
		public static readonly DependencyProperty ChartActualWidthProperty = DependencyProperty.Register("ChartActualWidth", typeof(double), typeof(Chart), new PropertyMetadata(200d));
		/// <summary>
		/// The chart actual height property
		/// </summary>
		public static readonly DependencyProperty ChartActualHeightProperty = DependencyProperty.Register("ChartActualHeight", typeof(double), typeof(Chart), new PropertyMetadata(200d));

		/// <summary>
		/// The last bar visible
		/// </summary>
		public static readonly DependencyProperty EndBarProperty = DependencyProperty.Register("EndBar", typeof(int), typeof(Chart), new PropertyMetadata(0));
		/// <summary>
		/// The first bar visible
		/// </summary>
		public static readonly DependencyProperty StartBarProperty = DependencyProperty.Register("StartBar", typeof(int), typeof(Chart), new PropertyMetadata(0));
		/// <summary>
		/// The track ball bar property
		/// </summary>
		public static readonly DependencyProperty TrackBallBarProperty = DependencyProperty.Register("TrackBallBar", typeof(int), typeof(Chart), new PropertyMetadata(0, OnTrackBallBarChanged));

		/// <summary>
		/// The chart style property
		/// </summary>
		public static readonly DependencyProperty ChartStyleProperty = DependencyProperty.Register("ChartStyle", typeof(ChartStyle), typeof(Chart), new PropertyMetadata(ChartsFacade.DefaultStyle, OnChartStyleChanged));
		/// <summary>
		/// The update chart property
		/// </summary>
		public static readonly DependencyProperty UpdateChartProperty = DependencyProperty.Register("UpdateChart", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnUpdateChartChanged));
		/// <summary>
		/// The mode property
		/// </summary>
		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ChartMode), typeof(Chart), new PropertyMetadata(ChartMode.Normal, OnModeChanged));

		/// <summary>
		/// The indicators property
		/// </summary>
		public static readonly DependencyProperty IndicatorsProperty = DependencyProperty.Register("Indicators", typeof(IndicatorManager), typeof(Chart), new PropertyMetadata(null, OnIndicatorsChanged));
		/// <summary>
		/// The is extended hours visible property
		/// </summary>
		public static readonly DependencyProperty IsExtendedHoursVisibleProperty = DependencyProperty.Register("IsExtendedHoursVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnIsExtendedHoursVisibleChanged));
		/// <summary>
		/// The price pane scale property
		/// </summary>
		public static readonly DependencyProperty PricePaneScaleProperty = DependencyProperty.Register("PricePaneScale", typeof(Enums.ScaleModeType), typeof(Chart), new PropertyMetadata(Enums.ScaleModeType.Linear, OnPricePaneScaleChanged));
		/// <summary>
		/// The is water mark visible property
		/// </summary>
		public static readonly DependencyProperty IsWaterMarkVisibleProperty = DependencyProperty.Register("IsWaterMarkVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnIsWaterMarkVisibleChanged));
		/// <summary>
		/// The watermark opacity property
		/// </summary>
		public static readonly DependencyProperty WatermarkOpacityProperty = DependencyProperty.Register("WatermarkOpacity", typeof(double), typeof(Chart), new PropertyMetadata(0.5, OnWatermarkOpacityChanged));
		/// <summary>
		/// The is volume pane visible property
		/// </summary>
		public static readonly DependencyProperty IsVolumePaneVisibleProperty = DependencyProperty.Register("IsVolumePaneVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnIsVolumePaneVisibleChanged));

		/// <summary>
		/// The is vertical grid visible property
		/// </summary>
		public static readonly DependencyProperty IsVerticalGridVisibleProperty = DependencyProperty.Register("IsVerticalGridVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true));
		/// <summary>
		/// The is scroll bar visible property
		/// </summary>
		public static readonly DependencyProperty IsScrollBarVisibleProperty = DependencyProperty.Register("IsScrollBarVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnIsScrollBarVisibleChanged));

		/// <summary>
		/// The panes property
		/// </summary>
		public static readonly DependencyProperty PanesProperty = DependencyProperty.Register("Panes", typeof(System.Collections.Generic.List<ChartPane>), typeof(Chart), new PropertyMetadata(null));

		/// <summary>
		/// The bars property
		/// </summary>
		public static readonly DependencyProperty BarsProperty = DependencyProperty.Register("Bars", typeof(Bars), typeof(Chart), new PropertyMetadata(null, OnBarsChanged));
		/// <summary>
		/// The chart background property
		/// </summary>
		public static readonly DependencyProperty ChartBackgroundProperty = DependencyProperty.Register("ChartBackground", typeof(Brush), typeof(Chart), new PropertyMetadata(Brushes.Transparent));

		/// <summary>
		/// The offset property
		/// </summary>
		public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(int), typeof(WealthLab.Chart.UserControls.Chart), new PropertyMetadata(0, OnOffsetPropertyChanged));
		/// <summary>
		/// The bar spacing property
		/// </summary>
		public static readonly DependencyProperty BarSpacingProperty = DependencyProperty.Register("BarSpacing", typeof(double), typeof(Chart), new PropertyMetadata(1d, OnBarSpacingPropertyChanged));

		/// <summary>
		/// The margin font size property
		/// </summary>
		public static readonly DependencyProperty MarginFontSizeProperty = DependencyProperty.Register("MarginFontSize", typeof(double), typeof(Chart), new PropertyMetadata(11d));

		/// <summary>
		/// The up bars brush property
		/// </summary>
		public static readonly DependencyProperty UpBarsBrushProperty = DependencyProperty.Register("UpBarsBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Green), OnUpBarsBrushChanged));
		/// <summary>
		/// The down bars brush property
		/// </summary>
		public static readonly DependencyProperty DownBarsBrushProperty = DependencyProperty.Register("DownBarsBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Red), OnDownBarsBrushChanged));

		/// <summary>
		/// The theme up bars brush property
		/// </summary>
		public static readonly DependencyProperty ThemeUpBarsBrushProperty = DependencyProperty.Register("ThemeUpBarsBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(null));
		/// <summary>
		/// The theme down bars brush property
		/// </summary>
		public static readonly DependencyProperty ThemeDownBarsBrushProperty = DependencyProperty.Register("ThemeDownBarsBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(null));

		/// <summary>
		/// The grid line stroke property
		/// </summary>
		public static readonly DependencyProperty GridLineStrokeProperty = DependencyProperty.Register("GridLineStroke", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The water mark foreground property
		/// </summary>
		public static readonly DependencyProperty WaterMarkForegroundProperty = DependencyProperty.Register("WaterMarkForeground", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The right axis background property
		/// </summary>
		public static readonly DependencyProperty RightAxisBackgroundProperty = DependencyProperty.Register("RightAxisBackground", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));
		/// <summary>
		/// The bottom axis background property
		/// </summary>
		public static readonly DependencyProperty BottomAxisBackgroundProperty = DependencyProperty.Register("BottomAxisBackground", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));

		/// <summary>
		/// The right axis label brush property
		/// </summary>
		public static readonly DependencyProperty RightAxisLabelBrushProperty = DependencyProperty.Register("RightAxisLabelBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black), OnRightAxisLabelBrushChanged));
		/// <summary>
		/// The bottom axis label brush property
		/// </summary>
		public static readonly DependencyProperty BottomAxisLabelBrushProperty = DependencyProperty.Register("BottomAxisLabelBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black), OnBottomAxisLabelBrushChanged));
		/// <summary>
		/// The last price label brush property
		/// </summary>
		public static readonly DependencyProperty LastPriceLabelBrushProperty = DependencyProperty.Register("LastPriceLabelBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

		/// <summary>
		/// The right margin width property
		/// </summary>
		public static readonly DependencyProperty RightMarginWidthProperty = DependencyProperty.Register("RightMarginWidth", typeof(double), typeof(Chart), new PropertyMetadata(60d));
		/// <summary>
		/// The water mark font size property
		/// </summary>
		public static readonly DependencyProperty WaterMarkFontSizeProperty = DependencyProperty.Register("WaterMarkFontSize", typeof(double), typeof(Chart), new PropertyMetadata(72d));
		/// <summary>
		/// The water mark font family property
		/// </summary>
		public static readonly DependencyProperty WaterMarkFontFamilyProperty = DependencyProperty.Register("WaterMarkFontFamily", typeof(FontFamily), typeof(Chart), new PropertyMetadata(new FontFamily("Arial")));
		/// <summary>
		/// The margin font family property
		/// </summary>
		public static readonly DependencyProperty MarginFontFamilyProperty = DependencyProperty.Register("MarginFontFamily", typeof(FontFamily), typeof(Chart), new PropertyMetadata(new FontFamily("Arial")));

		/// <summary>
		/// The indicator menu arrow brush property
		/// </summary>
		public static readonly DependencyProperty IndicatorMenuArrowBrushProperty = DependencyProperty.Register("IndicatorMenuArrowBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The extended hours background property
		/// </summary>
		public static readonly DependencyProperty ExtendedHoursBackgroundProperty = DependencyProperty.Register("ExtendedHoursBackground", typeof(Brush), typeof(Chart), new PropertyMetadata(null));

		/// <summary>
		/// The grid splitter brush property
		/// </summary>
		public static readonly DependencyProperty GridSplitterBrushProperty = DependencyProperty.Register("GridSplitterBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.DimGray)));

		/// <summary>
		/// The trackball stroke brush property
		/// </summary>
		public static readonly DependencyProperty TrackBallStrokeBrushProperty = DependencyProperty.Register("TrackBallStrokeBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The trackball fill brush property
		/// </summary>
		public static readonly DependencyProperty TrackBallFillBrushProperty = DependencyProperty.Register("TrackBallFillBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));

		/// <summary>
		/// The indicator label background brush property
		/// </summary>
		public static readonly DependencyProperty IndicatorLabelBackgroundBrushProperty = DependencyProperty.Register("IndicatorLabelBackgroundBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));

		/// <summary>
		/// The cross hair brush property
		/// </summary>
		public static readonly DependencyProperty CrossHairStrokeBrushProperty = DependencyProperty.Register("CrossHairStrokeBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The cross hair foreground brush property
		/// </summary>
		public static readonly DependencyProperty CrossHairForegroundBrushProperty = DependencyProperty.Register("CrossHairForegroundBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));
		/// <summary>
		/// The cross hair background brush property
		/// </summary>
		public static readonly DependencyProperty CrossHairBackgroundBrushProperty = DependencyProperty.Register("CrossHairBackgroundBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

		/// <summary>
		/// The zoom cursor stroke brush property
		/// </summary>
		public static readonly DependencyProperty ZoomCursorStrokeBrushProperty = DependencyProperty.Register("ZoomCursorStrokeBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
		/// <summary>
		/// The zoom cursor fill brush property
		/// </summary>
		public static readonly DependencyProperty ZoomCursorFillBrushProperty = DependencyProperty.Register("ZoomCursorFillBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Gainsboro)));

		/// <summary>
		/// The pad space stroke brush property
		/// </summary>
		public static readonly DependencyProperty PadSpaceStrokeBrushProperty = DependencyProperty.Register("PadSpaceStrokeBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

		/// <summary>
		/// The last price background brush property
		/// </summary>
		public static readonly DependencyProperty LastPriceBackgroundBrushProperty = DependencyProperty.Register("LastPriceBackgroundBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.White)));
		/// <summary>
		/// The last close stroke Brush property
		/// </summary>
		public static readonly DependencyProperty LastCloseStrokeBrushProperty = DependencyProperty.Register("LastCloseStrokeBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

		/// <summary>
		/// The grid line Opacity property
		/// </summary>
		public static readonly DependencyProperty GridLineOpacityProperty = DependencyProperty.Register("GridLineOpacity", typeof(double), typeof(Chart), new PropertyMetadata(0.5, OnGridLineOpacityChanged));

		/// <summary>
		/// The is last close visible property
		/// </summary>
		public static readonly DependencyProperty IsLastCloseVisibleProperty = DependencyProperty.Register("IsLastCloseVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnIsLastCloseVisibleChanged));

		/// <summary>
		/// The price tool tips
		/// </summary>
		public static readonly DependencyProperty PriceToolTipsProperty = DependencyProperty.Register("PriceToolTips", typeof(bool), typeof(Chart), new PropertyMetadata(true));
		/// <summary>
		/// The indicator tool tips
		/// </summary>
		public static readonly DependencyProperty IndicatorToolTipsProperty = DependencyProperty.Register("IndicatorToolTips", typeof(bool), typeof(Chart), new PropertyMetadata(true));
		/// <summary>
		/// The fundamental tool tips
		/// </summary>
		public static readonly DependencyProperty FundamentalToolTipsProperty = DependencyProperty.Register("FundamentalToolTips", typeof(bool), typeof(Chart), new PropertyMetadata(true));
		/// <summary>
		/// The enable data window
		/// </summary>
		public static readonly DependencyProperty EnableDataWindowProperty = DependencyProperty.Register("EnableDataWindow", typeof(bool), typeof(Chart), new PropertyMetadata(false));

		/// <summary>
		/// The is horizontal grid visible property
		/// </summary>
		public static readonly DependencyProperty IsHorizontalGridVisibleProperty = DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true));
		/// <summary>
		/// The is right axis visible
		/// </summary>
		public static readonly DependencyProperty IsRightAxisMarginVisibleProperty = DependencyProperty.Register("IsRightAxisMarginVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnIsRightAxisMarginVisibleChanged));

		/// <summary>
		/// The plotted indicators property
		/// </summary>
		public static readonly DependencyProperty PlottedIndicatorsProperty = DependencyProperty.Register("PlottedIndicators", typeof(System.Collections.Generic.List<DataSeries>), typeof(Chart), new PropertyMetadata(null));

		/// <summary>
		/// The chart glyph manager property
		/// </summary>
		public static readonly DependencyProperty ChartGlyphManagerProperty = DependencyProperty.Register("ChartGlyphManager", typeof(ChartGlyphManager), typeof(Chart), new PropertyMetadata(null, OnChartGlyphManagerChanged));

		/// <summary>
		/// The show dividends property
		/// </summary>
		public static readonly DependencyProperty ShowDividendsProperty = DependencyProperty.Register("ShowDividends", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnShowDividendsChanged));
		/// <summary>
		/// The show splits property
		/// </summary>
		public static readonly DependencyProperty ShowSplitsProperty = DependencyProperty.Register("ShowSplits", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnShowSplitsChanged));
		/// <summary>
		/// The show earnings property
		/// </summary>
		public static readonly DependencyProperty ShowEarningsProperty = DependencyProperty.Register("ShowEarnings", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnShowEarningsChanged));

		/// <summary>
		/// The is volume profile visible property
		/// </summary>
		public static readonly DependencyProperty IsPriceVolumeDistributionVisibleProperty = DependencyProperty.Register("IsPriceVolumeDistributionVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnIsPriceVolumeDistributionVisibleChanged));

		/// <summary>
		/// The volume profile brush property
		/// </summary>
		public static readonly DependencyProperty PriceVolumeDistributionBrushProperty = DependencyProperty.Register("PriceVolumeDistributionBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

		/// <summary>
		/// The is bottom axis visible
		/// </summary>
		public static readonly DependencyProperty IsXAxisMarginVisibleProperty = DependencyProperty.Register("IsXAxisMarginVisible", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnIsXAxisMarginVisibleChanged));
		/// <summary>
		/// The is price labels visible
		/// </summary>
		public static readonly DependencyProperty IsPriceLabelsVisibleProperty = DependencyProperty.Register("IsPriceLabelsVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnIsPriceLabelsVisibleChanged));

		/// <summary>
		/// The allow padding space  property
		/// </summary>
		public static readonly DependencyProperty AllowPaddingSpaceProperty = DependencyProperty.Register("AllowPaddingSpace", typeof(bool), typeof(Chart), new PropertyMetadata(false));

		/// <summary>
		/// The is trackball visible  property
		/// </summary>
		public static readonly DependencyProperty IsTrackBallVisibleProperty = DependencyProperty.Register("IsTrackBallVisible", typeof(bool), typeof(Chart), new PropertyMetadata(false));

		/// <summary>
		/// The show abbreviate labels property
		/// </summary>
		public static readonly DependencyProperty ShowAbbreviateLabelsProperty = DependencyProperty.Register("ShowAbbreviateLabels", typeof(bool), typeof(Chart), new PropertyMetadata(false, OnShowAbbreviateLabelsChanged));

		/// <summary>
		/// The plot area width
		/// </summary>
		public static readonly DependencyProperty PlotAreaWidthProperty = DependencyProperty.Register("PlotAreaWidth", typeof(double), typeof(Chart), new PropertyMetadata(0d));

		/// <summary>
		/// The P&F Plot Area Width
		/// </summary>
		public static readonly DependencyProperty PnFPlotAreaWidthProperty = DependencyProperty.Register("PnFPlotAreaWidth", typeof(int), typeof(Chart), new PropertyMetadata(0));

		/// <summary>
		/// The max price property
		/// </summary>
		public static readonly DependencyProperty MaxPriceProperty = DependencyProperty.Register("MaxPrice", typeof(double), typeof(Chart), new PropertyMetadata(0d));
		/// <summary>
		/// The min price property
		/// </summary>
		public static readonly DependencyProperty MinPriceProperty = DependencyProperty.Register("MinPrice", typeof(double), typeof(Chart), new PropertyMetadata(0d));
		/// <summary>
		/// The is pricepane menu visible property
		/// </summary>
		public static readonly DependencyProperty IsPricePaneMenuVisiableProperty = DependencyProperty.Register("IsPricePaneMenuVisiable", typeof(bool), typeof(Chart), new PropertyMetadata(true, OnIsPricePaneMenuVisiableChangedCallback));

		/// <summary>
		/// The p & f box size property
		/// </summary>
		public static readonly DependencyProperty PnFBoxSizeProperty = DependencyProperty.Register("PnFBoxSize", typeof(double), typeof(Chart), new PropertyMetadata(0d));
		/// <summary>
		/// The p & f reversal boxes property
		/// </summary>
		public static readonly DependencyProperty PnFReversalBoxesProperty = DependencyProperty.Register("PnFReversalBoxes", typeof(int), typeof(Chart), new PropertyMetadata(0));

		#endregion DependencyProperties

		#region Private Command Fields
		/// <summary>
		/// This stays null until it is assigned.
		/// </summary>
		private DelegateCommand ModifyPnFChartSettingsCommand;
		#endregion Private Command Fields

		#endregion Constructors

		#region Events

		/// <summary>
		/// Occurs when an indicator is moved down.
		/// </summary>
		public event EventHandler<IndicatorEventArgs> MoveIndicatorDown;
		/// <summary>
		/// Occurs when an indicator is moved up.
		/// </summary>
		public event EventHandler<IndicatorEventArgs> MoveIndicatorUp;
		/// <summary>
		/// Occurs when the chart is reset.
		/// </summary>
		public event EventHandler<EventArgs> ClearChart;
		/// <summary>
		/// Occurs when the chart is to be saved.
		/// </summary>
		public event EventHandler<EventArgs> SaveChart;

		/// <summary>
		/// Occurs when the visible bar numbers change.
		/// </summary>
		public event EventHandler<BarNumberEventArgs> BarNumberChanged;
		/// <summary>
		/// Occurs when the chart is scrolled.
		/// </summary>
		public event EventHandler<System.Windows.Controls.Primitives.ScrollEventArgs> ChartScrolled;
		/// <summary>
		/// Occurs when the chart is refreshed.
		/// </summary>
		public event EventHandler<EventArgs> ChartRefreshed;
		/// <summary>
		/// Occurs when a pane is added.
		/// </summary>
		public event EventHandler<EventArgs> PaneAdded;
		/// <summary>
		/// Occurs when a pane is removed.
		/// </summary>
		public event EventHandler<EventArgs> PaneRemoved;
		/// <summary>
		/// Occurs when a style is applied.
		/// </summary>
		public event EventHandler<EventArgs> StyleApplied;
		/// <summary>
		/// Occurs when the zoom changes.
		/// </summary>
		public event EventHandler<EventArgs> ZoomChanged;
		/// <summary>
		/// Occurs when the drawing objects change.
		/// </summary>
		public event EventHandler<EventArgs> DrawingObjectsChanged;
		/// <summary>
		/// Occurs when the cross hair moves.
		/// </summary>
		public event EventHandler<EventArgs> CrossHairMoved;
		/// <summary>
		/// Occurs when the price pane is created.
		/// </summary>
		public event EventHandler<EventArgs> PricePaneCreated;
		/// <summary>
		/// Occurs when the symbol is about to change.
		/// </summary>
		public event EventHandler<SymbolEventArgs> SymbolChanging;
		/// <summary>
		/// Occurs when the symbol has changed.
		/// </summary>
		public event EventHandler<SymbolEventArgs> SymbolChanged;
		/// <summary>
		/// Occurs when streaming starts.
		/// </summary>
		public event EventHandler<EventArgs> StreamingStarted;
		/// <summary>
		/// Occurs when streaming stops.
		/// </summary>
		public event EventHandler StreamingStopped;
		#endregion Events

		#region Private Members
		/// <summary>
		/// This holds the bar index captured when a drag begins, so later mouse positions can be
		/// applied relative to where the drag started.
		/// </summary>
		private int _barAtStartOfDrag;
		/// <summary>
		/// The crosshair is made up of two lines plus date and value labels, each label with its
		/// own border. Create, show and hide these fields as a group.
		/// </summary>
		private Border _borderCrossHairLabelDate;
		private Border _borderCrossHairLabelValue;
		/// <summary>
		/// This flag, false by default, marks that the padding is being changed. Keep it set for
		/// the whole adjustment.
		/// </summary>
		private bool _changingPadding;
		private System.Windows.Shapes.Line _crossHairHorizontal;
		private TextBlock _crossHairLabelDate;
		private TextBlock _crossHairLabelValue;
		/// <summary>
		/// This is the pane the crosshair currently belongs to, and it is null when no pane is set.
		/// _crossHairValue is expressed in this pane's scale.
		/// </summary>
		private ChartPane _crossHairPane;
		private double _crossHairValue;
		private System.Windows.Shapes.Line _crossHairVertical;
		private DataWindow _dataWindow;
		/// <summary>
		/// Only one of dragging the crosshair or zooming is expected to be in progress at a time.
		/// Both flags default to false.
		/// </summary>
		private bool _draggingCrossHair;
		/// <summary>
		/// These references are null when the mouse is over no drawing object or handle.
		/// </summary>
		private ChartDrawingObject _drawingObjectOver;
		private ChartDrawingObjectHandle _handleOver;
		/// <summary>
		/// These are the open, high, low and close labels, kept as four separate instances.
		/// </summary>
		private IndicatorLabel _labelClose;
		private IndicatorLabel _labelHigh;
		private IndicatorLabel _labelLow;
		private IndicatorLabel _labelOpen;
		private ChartDrawingObject _lastCdoMouseOver;
		/// <summary>
		/// This remembers the style applied last, so a later call can compare against it.
		/// </summary>
		private ChartStyle _lastChartStyle;
		private System.Windows.Shapes.Line _lastPriceLine;
		/// <summary>
		/// _padSpaceBar and _padSpaceStartBar are bar indices, and both start at 0.
		/// </summary>
		private int _padSpaceBar;
		private int _padSpaceStartBar;
		private System.Windows.Shapes.Polygon _paddingArrowDown;
		private System.Windows.Shapes.Polygon _paddingArrowUp;
		private System.Windows.Shapes.Line _paddingLine;
		private bool _paneResized;
		/// <summary>
		/// This keeps the previous Bars instance so it can be told apart from a newly assigned one.
		/// </summary>
		private Bars _previousBars;
		private ChartPane _pricePane;
		/// <summary>
		/// This flag, false by default, marks that a regeneration is in progress.
		/// </summary>
		private bool _regenerating;
		private bool _streamingRequested;
		private TextBlock _tbkDate;
		private TextBlock _tbkDateValue;
		private ChartToolTip _toolTip;
		private ChartPane _volumePane;
		/// <summary>
		/// _zoomStartBar and _zoomEndBar are bar indices chosen while zooming, and _zoomRect is the
		/// shape that shows the selected range.
		/// </summary>
		private int _zoomEndBar;
		private Rectangle _zoomRect;
		private int _zoomStartBar;
		private bool _zooming;
		/// <summary>
		/// This is a re-entrancy guard, false by default, for the mouse-left-button-up handling.
		/// </summary>
		private bool _handlingMouseLeftButtonUp;
		/// <summary>
		/// While this is true, requests to regenerate the chart are meant to be skipped.
		/// </summary>
		private bool _ignoreRegenerateChart;
		/// <summary>
		/// Each point-and-figure caption part has a label TextBlock and a value TextBlock. These
		/// pair up with the Scale, Box Size and Reversal label constants.
		/// </summary>
		private TextBlock _tbkPnfScaleLabel;
		private TextBlock _tbkPnfScaleValue;
		private TextBlock _tbkPnFBoxSizeLabel;
		private TextBlock _tbkPnFBoxSizeValue;
		private TextBlock _tbkPnFReversalBoxesLabel;
		private TextBlock _tbkPnFReversalBoxesValue;
		#endregion Private Members
	}
}
