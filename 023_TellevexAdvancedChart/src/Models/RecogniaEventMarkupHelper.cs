/*
 * Turns one RecogniaEvent into chart descriptors and plots its markup. RecogniaEventMarkupHelper,
 * a MEF-exported IndicatorHelper, wraps a RecogniaEventModel in a RecogniaEventMarkupDescriptor.
 * For Indicator and Oscillator events it also builds descriptors for the matching indicator
 * through that indicator's own helper, starting from its defaults and passing false to
 * EnableParameter for the parameters tied to the event. PlotIndicator later picks a pane from the
 * event's class and type and plots the descriptor's glyph there; RemovePlot takes the glyph off
 * whichever pane holds it. RecogniaEventModel is a view model over one event with a fixed icon
 * type and two change-notifying flags, and RecogniaEventsDescriptor holds event models, glyphs and
 * related settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// Exported under its own type rather than IndicatorHelper. NonShared gives each import a fresh
    /// instance, so the _target pane remembered by PlotIndicator is not shared between consumers.
    /// </summary>
    [Export(typeof (RecogniaEventMarkupHelper))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecogniaEventMarkupHelper : IndicatorHelper
    {
        /// <summary>
        /// The three parameter arrays are parallel and must stay aligned by index: 0 is the colour,
        /// 1 the line thickness and 2 the line style. Reordering one array without the others
        /// mismatches labels, types and defaults.
        /// </summary>
        private readonly object[] _paramDefaults;
        private readonly string[] _paramLabels;
        private readonly ParameterType[] _paramTypes;

        /// <summary>
        /// Pane chosen by the most recent PlotIndicator call; it is overwritten on every plot and
        /// may be null when no pane matches the event.
        /// </summary>
        private ChartPane _target;

        /// <summary>
        /// Fills the three parallel parameter arrays once; the properties below hand out these same
        /// array instances.
        /// </summary>
        public RecogniaEventMarkupHelper()
        {
            _paramDefaults = new object[]
                    {
                        ColorComboBox.Blue, // Item 0 is Color
                        1,  // Item 1 is integer
                        LineStyleType.Solid // Item 2 is Line Style
                    };
            _paramLabels = new[]
                   {
                       "Color",
                       "Line Thickness",
                       "Line Style"
                   };
            _paramTypes = new[]
                    {
                        ParameterType.ColorComboBox,
                        ParameterType.Integer,
                        ParameterType.LineStyle
                    };
        }

        /// <summary>
        /// Display name for this helper; it is fixed and does not depend on the event being shown.
        /// </summary>
        public override string FriendlyName
        {
            get { return "Pattern"; }
        }

        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// The parameter-only overload yields no descriptors, because markup needs an event.
        /// Descriptors come only from the overload that takes a RecogniaEventModel.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            return new List<IndicatorDescriptor>();
        }

        /// <summary>
        /// Returns the markup descriptor first, followed by any dependent indicator descriptors.
        /// The dependents are also stored in the markup descriptor's Indicators list, so the markup
        /// keeps a reference to the indicators created for it. For a Candlestick event the result
        /// holds just the markup; for an RSI event it holds the markup plus whatever RSIHelper
        /// generated.
        /// </summary>
        public List<IndicatorDescriptor> GenerateDescriptors(RecogniaEventModel evt, object[] parameters)
        {
            var result = new List<IndicatorDescriptor>();
            var indDesc = new RecogniaEventMarkupDescriptor(this, parameters);
            indDesc.RecogniaEvent = evt;
            result.Add(indDesc);

            // Colour uniqueness is applied while the list holds only the markup descriptor, so the
            // dependent indicators added next are not part of this call.
            MakeColorUnique(result, false);

            var dependentIndicators = GenerateDependentIndicators(evt.RecogniaEvent);
            indDesc.Indicators.AddRange(dependentIndicators);
            result.AddRange(dependentIndicators);

            return result;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
        }

        /// <summary>
        /// Only RecogniaEventMarkupDescriptor instances that carry a Glyph are plotted; anything
        /// else, or an event with no target pane, is silently skipped.
        /// </summary>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var descriptor = indDesc as RecogniaEventMarkupDescriptor;
            if (descriptor != null && descriptor.Glyph != null)
            {
                _target = CreateTargetPane(descriptor);

                if (_target != null)
                {
                    _target.PlotIndicator(descriptor.Glyph, descriptor, true);
                }
            }
        }

        /// <summary>
        /// Removes the glyph from the pane recorded on the glyph itself, not from _target. This
        /// still works after later plots have overwritten _target, and it does nothing if the glyph
        /// was never placed on a pane.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            var descriptor = indDesc as RecogniaEventMarkupDescriptor;
            if (descriptor != null && descriptor.Glyph != null && descriptor.Glyph.Pane != null)
            {
                descriptor.Glyph.Pane.RemovePlot(descriptor.Glyph);
            }
        }

        /// <summary>
        /// Every line style except Histogram is accepted for markup lines.
        /// </summary>
        public override bool IsLineStyleAppliable(LineStyleType lineStyle)
        {
            if (lineStyle == LineStyleType.Histogram) return false;
            return true;
        }

        /// <summary>
        /// Chooses the pane from the event class and then from the event type. Candlestick, Classic
        /// and ElliottWaves classes go to the first chart pane. For Indicator and Oscillator
        /// classes, overlay types (SMA, Bollinger band, Elliott waves) also use the first pane, and
        /// oscillator types use a pane keyed by the event ID. Any other class or type yields null,
        /// so PlotIndicator plots nothing.
        /// </summary>
        private ChartPane CreateTargetPane(RecogniaEventMarkupDescriptor desc)
        {
            if (desc.RecogniaEvent.RecogniaEvent.Class == RecogniaEventClass.Candlestick
                || desc.RecogniaEvent.RecogniaEvent.Class == RecogniaEventClass.Classic
                || desc.RecogniaEvent.RecogniaEvent.Class == RecogniaEventClass.ElliottWaves)
            {
                return Chart.Panes[0];
            }
            if (desc.RecogniaEvent.RecogniaEvent.Class == RecogniaEventClass.Indicator
                || desc.RecogniaEvent.RecogniaEvent.Class == RecogniaEventClass.Oscillator)
            {
                switch (desc.RecogniaEvent.RecogniaEvent.EventTypeID)
                {
                    case (int) RecogniaEventType.RSI:
                    case (int) RecogniaEventType.MACD:
                    case (int) RecogniaEventType.StandardMomentum:
                    case (int) RecogniaEventType.KSTWeeklyContrarian:
                    case (int) RecogniaEventType.KSTDailyReversal: 
                    case (int) RecogniaEventType.KSTWeeklyIdentity:
                    case (int) RecogniaEventType.WilliamsRange:
                    case (int) RecogniaEventType.CCI:
                    case (int) RecogniaEventType.Stochastics:
                    case (int) RecogniaEventType.SlowStochastics:
                        // Uses the event ID as the pane key. GenerateDependentIndicators passes
                        // that same ID as TargetPaneMoniker to the oscillator helpers.
                        return CreateTargetPane(desc.RecogniaEvent.RecogniaEvent.ID);
                    case (int) RecogniaEventType.SMA50:
                    case (int) RecogniaEventType.SMA100:
                    case (int) RecogniaEventType.SMA200:
                    case (int) RecogniaEventType.BollingerBand:
                    case (int) RecogniaEventType.ElliottWaves:
                        return Chart.Panes[0];
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Builds the indicator descriptors behind an Indicator or Oscillator event, choosing them
        /// by EventTypeID. Other classes, a null Chart or a null Chart.Indicators, ElliottWaves and
        /// unlisted types all return an empty list. Each branch takes the helper's defaults and
        /// then passes false to EnableParameter for named parameters on the generated descriptors.
        /// Those indexed accesses require each helper to return at least one descriptor, and at
        /// least two for the stochastics types.
        /// </summary>
        private List<IndicatorDescriptor> GenerateDependentIndicators(RecogniaEvent evt)
        {
            var descriptors = new List<IndicatorDescriptor>();
            if (evt.Class == RecogniaEventClass.Indicator || evt.Class == RecogniaEventClass.Oscillator)
            {
                if (Chart != null && Chart.Indicators != null)
                {
                    switch (evt.EventTypeID)
                    {
                        case (int) RecogniaEventType.SMA50:
                        case (int) RecogniaEventType.SMA100:
                        case (int) RecogniaEventType.SMA200:
                            // The periods come from EventTypeSpecific, not from the event type, so
                            // an SMA50 event whose text is "50|200" produces two SMA descriptors,
                            // and empty or unparsable text produces none.
                            var periods = GetSMAPeriods(evt.EventTypeSpecific);
                            periods.ForEach( period => descriptors.AddRange(CreateSMA(period)));

                            // With two or more SMAs, a separate SMAHelper spreads distinct colours
                            // across all SMA descriptors so the lines can be told apart; a single
                            // SMA keeps its default colour.
                            if (periods.Count > 1)
                            {
                                var smaHelper = new SMAHelper { Chart = Chart };
                                smaHelper.MakeColorUnique(descriptors, true);
                            }

                            break;
                        case (int) RecogniaEventType.BollingerBand:
                            var bandHelper = new BollingerBandHelper { Chart = Chart };
                            // The Bollinger band helper gets no TargetPaneMoniker, matching
                            // CreateTargetPane, which places Bollinger events on the first pane.
                            var bandDescs = bandHelper.GenerateDescriptors(bandHelper.ParamDefaults);
                            bandDescs[0].EnableParameter("Period", false);
                            bandDescs[0].EnableParameter("Source", false);
                            descriptors.AddRange(bandDescs);
                            break;
                        case (int) RecogniaEventType.RSI:
                            var rsiHelper = new RSIHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var rsiDescs = rsiHelper.GenerateDescriptors(rsiHelper.ParamDefaults);
                            rsiDescs[0].EnableParameter("Period", false);
                            rsiDescs[0].EnableParameter("Source", false);
                            rsiDescs[0].EnableParameter("Oscillator.OverboughtLevel", false);
                            rsiDescs[0].EnableParameter("Oscillator.OversoldLevel", false);
                            descriptors.AddRange(rsiDescs);
                            break;
                        case (int) RecogniaEventType.MACD:
                            var macdHelper = new MACDHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            // The defaults are copied into a list and passed back unchanged as an
                            // array, so the MACD descriptors use the helper's default parameters.
                            var macdDefaults = new List<object>(macdHelper.ParamDefaults);
                            var macdDescs = macdHelper.GenerateDescriptors(macdDefaults.ToArray());
                            macdDescs[0].EnableParameter("Source", false);
                            macdDescs[0].EnableParameter("Period 1", false);
                            macdDescs[0].EnableParameter("Period 2", false);
                            macdDescs[0].EnableParameter("Signal Line", false);
                            descriptors.AddRange(macdDescs);
                            break;
                        case (int) RecogniaEventType.StandardMomentum:
                            var stdHelper = new StdMomentumHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var stdDescs = stdHelper.GenerateDescriptors(stdHelper.ParamDefaults);
                            stdDescs[0].EnableParameter("Period", false);
                            stdDescs[0].EnableParameter("Source", false);
                            stdDescs[0].EnableParameter("Oscillator.OverboughtLevel", false);
                            stdDescs[0].EnableParameter("Oscillator.OversoldLevel", false);
                            descriptors.AddRange(stdDescs);
                            break;
                        case (int) RecogniaEventType.KSTWeeklyContrarian:
                            // Each KST variant builds settings from its own KSTType and the
                            // event's price period. A price period other than Daily or Weekly
                            // gives null settings to CreateKST.
                            descriptors.AddRange(CreateKST(evt.ID, GetRecogniaKSTSettings(KSTType.KSTWeeklyContrarian, evt.PricePeriod)));
                            break;
                        case (int) RecogniaEventType.KSTDailyReversal:
                            descriptors.AddRange(CreateKST(evt.ID, GetRecogniaKSTSettings(KSTType.KSTDailyReversal, evt.PricePeriod)));
                            break;
                        case (int) RecogniaEventType.KSTWeeklyIdentity:
                            descriptors.AddRange(CreateKST(evt.ID, GetRecogniaKSTSettings(KSTType.KSTWeeklyIdentity, evt.PricePeriod)));
                            break;
                        case (int) RecogniaEventType.WilliamsRange:
                            var wrHelper = new WilliamsRHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var wrDescs = wrHelper.GenerateDescriptors(wrHelper.ParamDefaults);
                            wrDescs[0].EnableParameter("Period", false);
                            descriptors.AddRange(wrDescs);
                            break;
                        case (int) RecogniaEventType.CCI:
                            var cciHelper = new CCIHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var cciDescs = cciHelper.GenerateDescriptors(cciHelper.ParamDefaults);
                            cciDescs[0].EnableParameter("Period", false);
                            cciDescs[0].EnableParameter("Oscillator.OverboughtLevel", false);
                            cciDescs[0].EnableParameter("Oscillator.OversoldLevel", false);
                            descriptors.AddRange(cciDescs);
                            break;
                        case (int) RecogniaEventType.Stochastics:
                            var stoHelper = new StochasticsHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var stoDescs = stoHelper.GenerateDescriptors(stoHelper.ParamDefaults);
                            stoDescs[0].EnableParameter("Period", false);
                            stoDescs[0].EnableParameter("Oscillator.OverboughtLevel", false);
                            stoDescs[0].EnableParameter("Oscillator.OversoldLevel", false);
                            // The second stochastics descriptor exposes its own Period and
                            // Smoothing parameters, which are passed false separately from the
                            // first descriptor's.
                            stoDescs[1].EnableParameter("Period", false);
                            stoDescs[1].EnableParameter("Smoothing", false);
                            descriptors.AddRange(stoDescs);
                            break;
                        case (int) RecogniaEventType.SlowStochastics:
                            var slStoHelper = new SlowStochasticsHelper {Chart = Chart, TargetPaneMoniker = evt.ID};
                            var slStoDescs = slStoHelper.GenerateDescriptors(slStoHelper.ParamDefaults);
                            slStoDescs[0].EnableParameter("Period", false);
                            slStoDescs[0].EnableParameter("Smoothing", false);
                            slStoDescs[0].EnableParameter("Oscillator.OverboughtLevel", false);
                            slStoDescs[0].EnableParameter("Oscillator.OversoldLevel", false);
                            // For slow stochastics the second descriptor has Period and Source
                            // passed false, a different set from the one used for regular
                            // stochastics.
                            slStoDescs[1].EnableParameter("Period", false);
                            slStoDescs[1].EnableParameter("Source", false);
                            descriptors.AddRange(slStoDescs);
                            break;
                        case (int) RecogniaEventType.ElliottWaves:
                            //do nothing
                            break;
                    }
                }
            }
            return descriptors;
        }

        /// <summary>
        /// Returns fixed ROC and moving-average period pairs for each KST type, chosen first by
        /// price period. For example, KSTWeeklyIdentity on Weekly data gives ROC/MA pairs 39/26,
        /// 52/26, 78/26 and 104/39. An unlisted KSTType throws ArgumentOutOfRangeException, and a
        /// price period other than Daily or Weekly returns null.
        /// </summary>
        private KSTSettingsDto GetRecogniaKSTSettings(KSTType kstType, RecogniaEventPricePeriod pricePeriod)
        {
            if (pricePeriod == RecogniaEventPricePeriod.Daily)
            {
                switch (kstType)
                {
                    case KSTType.KSTWeeklyContrarian:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 10, Period1MA = 10, Period2ROC = 15, Period2MA = 10, Period3ROC = 20, Period3MA = 10, Period4ROC = 30, Period4MA = 15 }
                        };
                    case KSTType.KSTDailyReversal:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 10, Period1MA = 10, Period2ROC = 13, Period2MA = 13, Period3ROC = 15, Period3MA = 15, Period4ROC = 20, Period4MA = 20 }
                        };
                    case KSTType.KSTWeeklyIdentity:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 9, Period1MA = 6, Period2ROC = 12, Period2MA = 6, Period3ROC = 18, Period3MA = 6, Period4ROC = 24, Period4MA = 9 }
                        };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // The weekly table differs from the daily one for the contrarian and identity types;
            // KSTDailyReversal uses the same values in both tables.
            if (pricePeriod == RecogniaEventPricePeriod.Weekly)
            {
                switch (kstType)
                {
                    case KSTType.KSTWeeklyContrarian:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 3, Period1MA = 3, Period2ROC = 4, Period2MA = 4, Period3ROC = 6, Period3MA = 6, Period4ROC = 10, Period4MA = 8 }
                        };
                    case KSTType.KSTDailyReversal:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 10, Period1MA = 10, Period2ROC = 13, Period2MA = 13, Period3ROC = 15, Period3MA = 15, Period4ROC = 20, Period4MA = 20 }
                        };
                    case KSTType.KSTWeeklyIdentity:
                        return new KSTSettingsDto()
                        {
                            KSTType = kstType,
                            KSTParameters = new KSTFormulaParameters() { Period1ROC = 39, Period1MA = 26, Period2ROC = 52, Period2MA = 26, Period3ROC = 78, Period3MA = 26, Period4ROC = 104, Period4MA = 39 }
                        };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return null;
        }

        /// <summary>
        /// Creates SMA descriptors for one period. The helper's defaults are copied into a new list
        /// so that writing the period into slot 4 does not change SMAHelper's own ParamDefaults.
        /// The first descriptor then has Period and Source passed false.
        /// </summary>
        private List<IndicatorDescriptor> CreateSMA(int period)
        {
            var smaHelper = new SMAHelper { Chart = Chart };
            var defaults = new List<object>(smaHelper.ParamDefaults);
            // Slot 4 is where SMAHelper's defaults hold the period that this code overrides; it
            // must match that helper's parameter order.
            defaults[4] = period;
            var descriptors = smaHelper.GenerateDescriptors(defaults.ToArray());
            descriptors[0].EnableParameter("Period", false);
            descriptors[0].EnableParameter("Source", false);
            return descriptors;
        }

        /// <summary>
        /// Creates KST descriptors on the pane named by targetPaneMoniker. The settings object
        /// replaces slot 4 of a copied defaults list. On the first descriptor, Source, the KST type
        /// and all eight formula periods are passed false; on the second, Source and Period are
        /// passed false.
        /// </summary>
        private List<IndicatorDescriptor> CreateKST(string targetPaneMoniker, KSTSettingsDto kstSettings)
        {
            var kstHelper = new KSTSMAHelper() { Chart = Chart, TargetPaneMoniker = targetPaneMoniker};
            var defaults = new List<object>(kstHelper.ParamDefaults);
            // kstSettings may be null when the event's price period was neither Daily nor Weekly,
            // and it is stored as given.
            defaults[4] = kstSettings;
            var descriptors = kstHelper.GenerateDescriptors(defaults.ToArray());
            descriptors[0].EnableParameter("Source", false);
            descriptors[0].EnableParameter("Parameters.KSTType", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period1ROC", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period1MA", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period2ROC", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period2MA", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period3ROC", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period3MA", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period4ROC", false);
            descriptors[0].EnableParameter("Parameters.KSTParameters.Period4MA", false);
            descriptors[1].EnableParameter("Source", false);
            descriptors[1].EnableParameter("Period", false);
            return descriptors;
        }

        /// <summary>
        /// Splits on '|' and keeps only the entries int.TryParse accepts, in order. "50|100|200"
        /// gives [50, 100, 200], "50||abc" gives [50], and null or whitespace input returns an
        /// empty list without splitting.
        /// </summary>
        private List<int> GetSMAPeriods(string eventTypeSpecific)
        {
            var result = new List<int>();
            if (string.IsNullOrWhiteSpace(eventTypeSpecific)) return result;
            var splits = eventTypeSpecific.Split('|');
            foreach (string entry in splits)
            {
                var number = 0;
                if(int.TryParse(entry, out number))
                {
                    result.Add(number);
                }
            }
            return result;
        }

        private List<int> GetMACDParameters(string eventTypeSpecific)
        {
            var result = new List<int>();
            if (string.IsNullOrWhiteSpace(eventTypeSpecific)) return result;
            var splits = eventTypeSpecific.Split('|');
            foreach (string entry in splits)
            {
                var number = 0;
                if (int.TryParse(entry, out number))
                {
                    result.Add(number);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// View model for a single RecogniaEvent. The wrapped event and its icon type are set once in
    /// the constructor, and both have private setters, so the icon always reflects the event the
    /// model was built with.
    /// </summary>
    public class RecogniaEventModel : ViewModelBase
    {
        private bool _isAddedToChart;
        private bool _isTimeFrameMatch;

        /// <summary>
        /// A null event throws NullReferenceException inside SetEventIconType, because that method
        /// reads the event's properties straight away.
        /// </summary>
        public RecogniaEventModel(RecogniaEvent recogniaEvent)
        {
            RecogniaEvent = recogniaEvent;
            SetEventIconType();
        }

        /// <summary>
        /// Long trades get only Others or AnticipatedOthers, based on IsTechnicalEvent, whatever
        /// their class. Every other trade type maps its class to a class-specific icon, using the
        /// Anticipated variant when IsTechnicalEvent is false. A class outside the five listed
        /// falls back to Others in both branches, even for a non-technical event.
        /// </summary>
        private void SetEventIconType()
        {
            if (RecogniaEvent.TradeType == RecogniaEventTradeType.Long)
            {
                EventIconType = RecogniaEvent.IsTechnicalEvent
                                    ? Enums.RecogniaEventIconType.Others
                                    : Enums.RecogniaEventIconType.AnticipatedOthers;
            }
            else
            {
                var iconType = Enums.RecogniaEventIconType.Others;
                if (RecogniaEvent.IsTechnicalEvent)
                {
                    switch (RecogniaEvent.Class)
                    {
                        case RecogniaEventClass.Candlestick:
                            iconType = Enums.RecogniaEventIconType.Candlestick;
                            break;
                        case RecogniaEventClass.Classic:
                            iconType = Enums.RecogniaEventIconType.Classic;
                            break;
                        case RecogniaEventClass.ElliottWaves:
                            iconType = Enums.RecogniaEventIconType.ElliottWaves;
                            break;
                        case RecogniaEventClass.Indicator:
                            iconType = Enums.RecogniaEventIconType.Indicator;
                            break;
                        case RecogniaEventClass.Oscillator:
                            iconType = Enums.RecogniaEventIconType.Oscillator;
                            break;
                    }
                }
                else
                {
                    switch (RecogniaEvent.Class)
                    {
                        case RecogniaEventClass.Candlestick:
                            iconType = Enums.RecogniaEventIconType.AnticipatedCandlestick;
                            break;
                        case RecogniaEventClass.Classic:
                            iconType = Enums.RecogniaEventIconType.AnticipatedClassic;
                            break;
                        case RecogniaEventClass.ElliottWaves:
                            iconType = Enums.RecogniaEventIconType.AnticipatedElliottWaves;
                            break;
                        case RecogniaEventClass.Indicator:
                            iconType = Enums.RecogniaEventIconType.AnticipatedIndicator;
                            break;
                        case RecogniaEventClass.Oscillator:
                            iconType = Enums.RecogniaEventIconType.AnticipatedOscillator;
                            break;
                    }
                }
                EventIconType = iconType;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting the same value
        /// again does not notify bound views.
        /// </summary>
        public bool IsAddedToChart
        {
            get { return _isAddedToChart; }
            set
            {
                if (_isAddedToChart != value)
                {
                    _isAddedToChart = value;
                    RaisePropertyChanged("IsAddedToChart");
                }
            }
        }

        /// <summary>
        /// Same change-only notification as IsAddedToChart.
        /// </summary>
        public bool IsTimeFrameMatch
        {
            get { return _isTimeFrameMatch; }
            set
            {
                if (_isTimeFrameMatch != value)
                {
                    _isTimeFrameMatch = value;
                    RaisePropertyChanged("IsTimeFrameMatch");
                }
            }
        }

        public RecogniaEvent RecogniaEvent { get; private set; }

        /// <summary>
        /// Formats the count with a unit that follows the price period. Daily 1 gives "1 Day" and
        /// Weekly 5 gives "5 Weeks". Any count not above 1 takes the singular form, and an unlisted
        /// period keeps the default "Days".
        /// </summary>
        public string InboundTrendDuration
        {
            get
            {
                string period = "Days";
                switch (RecogniaEvent.PricePeriod)
                {
                    case RecogniaEventPricePeriod.Daily:
                        period = RecogniaEvent.InboundTrendDuration > 1 ? "Days" : "Day";
                        break;
                    case RecogniaEventPricePeriod.Weekly:
                        period = RecogniaEvent.InboundTrendDuration > 1 ? "Weeks" : "Week";
                        break;
                }
                return string.Format("{0} {1}", RecogniaEvent.InboundTrendDuration, period);
            }
        }

        /// <summary>
        /// Same formatting as InboundTrendDuration, applied to the event's Duration.
        /// </summary>
        public string Duration
        {
            get
            {
                string period = "Days";
                switch (RecogniaEvent.PricePeriod)
                {
                    case RecogniaEventPricePeriod.Daily:
                        period = RecogniaEvent.Duration > 1 ? "Days" : "Day";
                        break;
                    case RecogniaEventPricePeriod.Weekly:
                        period = RecogniaEvent.Duration > 1 ? "Weeks" : "Week";
                        break;
                }
                return string.Format("{0} {1}", RecogniaEvent.Duration, period);
            }
        }

        public Enums.RecogniaEventIconType EventIconType { get; private set; }

        /// <summary>
        /// Checks EventTypeID rather than Class, so an event of class ElliottWaves whose type ID
        /// differs returns false.
        /// </summary>
        public bool IsElliottWave
        {
            get { return RecogniaEvent.EventTypeID == (int) RecogniaEventType.ElliottWaves; }
        }
    }

    /// <summary>
    /// Descriptor that carries a set of event models and their glyphs along with preference,
    /// trend-line and bar-count state.
    /// </summary>
    public class RecogniaEventsDescriptor : IndicatorDescriptor
    {
        /// <summary>
        /// Both lists are created once in the constructor and exposed through getter-only
        /// properties; callers change their contents but cannot replace the list instances.
        /// </summary>
        private readonly List<RecogniaEventGlyph> _eventGlyphs;
        private readonly List<RecogniaEventModel> _events;

        public RecogniaEventsDescriptor(IndicatorHelper helper, object[] parameters)
            : base(helper, parameters)
        {
            _events = new List<RecogniaEventModel>();
            _eventGlyphs = new List<RecogniaEventGlyph>();
        }

        public List<RecogniaEventGlyph> EventGlyphs
        {
            get { return _eventGlyphs; }
        }

        public List<RecogniaEventModel> Events
        {
            get { return _events; }
        }

        public Common.Models.RecogniaPreference RecogniaPreference { get; set; }

        public RecogniaTrendLines RecogniaTrendLines { get; set; }

        public int LastSyntheticBars { get; set; }

        public int SyntheticBars { get; set; }
    }
}
