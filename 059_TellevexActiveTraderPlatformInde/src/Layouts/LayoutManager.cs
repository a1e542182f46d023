/*
 * Keeps the in-memory list of trading-screen layouts, tracks the single layout instance that is
 * active, and sends the changes it makes to the injected storage service as request objects, some
 * with a callback. Loading starts with LoadLayouts. Its names callback either sends one fetch per
 * stored name, counted down in LayoutResponse, or, when nothing usable comes back, builds nine
 * built-in layouts and stores them. Once every fetch has answered, each newly introduced layout
 * not yet recorded in the preferences is added and stored, so an existing stored set gains it
 * once. GetLayout, DeleteLayout and MakeLayoutDefault update the list and the active layout and
 * then write to storage. The built-in layouts are fixed grids of tool windows whose positions and
 * sizes tile the screen with three-unit gutters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// Owns the list of layout descriptions and the one live layout object. The Interlocked calls
    /// guard only the pending-fetch counter, and no lock covers Layouts or CurrentLayout, so
    /// callers decide which thread touches them.
    /// </summary>
    public class LayoutManager
    {
        /// <summary>
        /// Every Request in this class is invoked against this service: stores, the name list,
        /// per-name fetches and the name-keyed request sent on delete. Requests built without a
        /// callback never report back, so their outcome is not checked.
        /// </summary>
        private readonly ILayoutStorageService _layoutStorage;
        /// <summary>
        /// Only its NewlyAddedLayouts list is used. It records which names from
        /// _newLayoutsIntroduced are already part of the stored set and is created on demand when
        /// null. LayoutResponse skips the merge when this reference is null, but the seeding path
        /// of NamesResponse reads it directly, so it must be supplied for a first run.
        /// </summary>
        private readonly ILayoutPreferences _layoutPreferences;

        /// <summary>
        /// Built once in the constructor and reused as the positions tool context by the Option
        /// Trader layout and by both hi-res layouts, so those tools all point at this one value.
        /// The other builders create a fresh positions context on each call. This one carries only
        /// the view name, with no ContractName entry.
        /// </summary>
        private readonly Context _positionsContext;
        /// <summary>
        /// Marks the second trade view of the hi-res trader layout with IsSecondDefault, the same
        /// flag the Quick Trade builder sets on a local context for its own second trade view.
        /// </summary>
        private readonly Context _kirkmanSecondTradeContext;
        /// <summary>
        /// These four chart contexts belong to the hi-res trader layout's charts. Each pairs a
        /// Symbol with a CurrentView entry holding a serialized ChartPreference XML document: view
        /// name, symbol, save options, indicator list, chart style, pricing axis and time scale.
        /// Only that layout's builder reads them.
        /// </summary>
        private readonly Context _kirkmanFirstChartContext;
        private readonly Context _kirkmanSecondChartContext;
        private readonly Context _kirkmanThirdChartContext;
        private readonly Context _kirkmanFourthChartContext;
        /// <summary>
        /// The three chart contexts for the hi-res technical layout are built the same way as the
        /// four above and are used by its three chart tools in this order.
        /// </summary>
        private readonly Context _collierFirstChartContext;
        private readonly Context _collierSecondChartContext;
        private readonly Context _collierThirdChartContext;

        /// <summary>
        /// Counts the fetches still outstanding after NamesResponse sends its per-name requests.
        /// Interlocked.Exchange sets it to the name count, and every LayoutResponse lowers it with
        /// Interlocked.Decrement, including responses that bring no layout. Reaching zero triggers
        /// the merge of newly introduced layouts. Example: three stored names set it to 3, and the
        /// third response brings it to 0.
        /// </summary>
        private int _layoutsToLoad = 0;
        /// <summary>
        /// Names of built-in layouts that a stored set should gain once if it lacks them.
        /// GetDefaultLayout must handle each name; a name it does not know yields null and is
        /// skipped in both response handlers.
        /// </summary>
        private List<string> _newLayoutsIntroduced;
        /// <summary>
        /// Public observable list of layout descriptions that views can bind to. NamesResponse
        /// clears and refills it, GetLayout appends entries it does not hold, and DeleteLayout
        /// removes them. The response handlers add without a Contains check, so only GetLayout
        /// guards against a second copy of the same entry.
        /// </summary>
        public ObservableCollection<LayoutProperties> Layouts = new ObservableCollection<LayoutProperties>();

        /// <summary>
        /// The single active layout object. It is null before the first GetLayout and after
        /// DeleteLayout removes the active layout. DeactivateLayout and SaveLayout dereference it
        /// directly, so a layout must have been selected first.
        /// </summary>
        public ILayout CurrentLayout { get; set; }

        /// <summary>
        /// Stores the two services and builds every shared context up front. The default-layout
        /// builders read these fields and run only from the response handlers or GetDefaultLayout,
        /// so the contexts exist by then. No storage call happens here; loading starts only with
        /// LoadLayouts.
        /// </summary>
        public LayoutManager(ILayoutStorageService layoutStorage, ILayoutPreferences layoutPreferences)
        {
            _layoutStorage = layoutStorage;
            _layoutPreferences = layoutPreferences;

            // Lists only Option Trader, which is also one of the nine seeded defaults. A freshly
            // seeded set therefore records it as already present, while an older stored set gains
            // it after loading.
            _newLayoutsIntroduced = new List<string>
                                        {
                                            "Option Trader",
                                        };

            // Positions view context with only a ViewName. It becomes _positionsContext, the value
            // shared by three builders.
            _positionsContext = new Context {["ViewName"] = "Positions"};

            _kirkmanSecondTradeContext = new Context { ["IsSecondDefault"] = true };

            // Each chart context holds its symbol twice: in the Symbol property and in the XML's
            // Symbol element. These are separate literals, so changing a chart's symbol means
            // editing both.
            _kirkmanFirstChartContext = new Context
                                            {
                                                Symbol = ".DJI",
                                                ["CurrentView"] =
                                                    "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Halvorsen View 1</ViewName><Symbol>.DJI</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Weekly</BarScaleValue><BarInterval>0</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr>BollingerBandHelper`255,121,179,253|1|Solid|Close|20|2|0.5|`95b21a5c-2b0c-4159-b91f-e36144aac7f3~APOHelper`255,254,140,0|1|Solid|Close|10|20|`8ffe6ccb-fcd0-4586-b72a-54aabf541d9e~</IndicatorsStr><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>Mountain</ChartStyleName><PricingAxis>Linear</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>true</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>TenYear</TimePeriod><StartDate>2002-05-14T16:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>Weekly</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                            };
            _kirkmanSecondChartContext = new Context
                                             {
                                                 Symbol = ".DJI",
                                                 ["CurrentView"] =
                                                     "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Halvorsen View 2</ViewName><Symbol>.DJI</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Daily</BarScaleValue><BarInterval>0</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr>ComparisonIndicatorHelper`.VIX|255,0,255,255|2|Solid|`2b5eeaee-efab-4953-b035-134565815178~ComparisonIndicatorHelper`VXX|255,124,252,0|2|Solid|`85cd15ed-2637-4eb8-a498-7f94a988dc21~ComparisonIndicatorHelper`EUO|255,122,41,254|2|Solid|`cf7222ec-3e3d-4709-a52c-f82acf9ac00a~ComparisonIndicatorHelper`TZA|255,0,169,101|2|Solid|`01d8a027-f979-4728-866d-b69d308e6eed~</IndicatorsStr><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>Mountain</ChartStyleName><PricingAxis>Percent</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>false</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>OneYear</TimePeriod><StartDate>2011-05-14T16:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>Daily</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                             };
            _kirkmanThirdChartContext = new Context
                                            {
                                                Symbol = ".SPX",
                                                ["CurrentView"] =
                                                    "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Halvorsen View 3</ViewName><Symbol>.SPX</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Weekly</BarScaleValue><BarInterval>0</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr>SMAHelper`255,255,42,0|1|Solid|Close|50|`09a2d20e-71d8-4e0e-8dff-c2014b50356d~SMAHelper`255,25,98,200|1|Solid|Close|200|`53381a87-bc41-4011-a8c1-74804bf129c6~RSIHelper`255,25,98,200|1|Solid|Close|14|OscillatorSettings;False;255,25,98,200;70;255,255,42,0;30;0|`c6ce5512-57e7-4fbd-ba87-ac28ba34d55d~</IndicatorsStr><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>OHLC</ChartStyleName><PricingAxis>Linear</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>false</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>FiveYear</TimePeriod><StartDate>2007-05-14T16:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>Weekly</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                            };
            _kirkmanFourthChartContext = new Context
                                             {
                                                 Symbol = ".SPX",
                                                 ["CurrentView"] =
                                                     "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Halvorsen View 4</ViewName><Symbol>.SPX</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Daily</BarScaleValue><BarInterval>0</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr>SMAHelper`255,255,42,0|1|Solid|Close|12|`380da8a2-d83a-4896-bed9-e9ad0c4f25f4~MACDHelper`255,181,0,0|255,25,98,200|1|Solid|Close|12|26|9|`78c20aae-1f5c-4954-b300-297536614640~EMAHelper`255,0,169,101|1|Solid|V278c20aae-1f5c-4954-b300-297536614640,0|9|Modern|`429f218d-b493-4556-a68e-38ceda7df83e~</IndicatorsStr><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>Candlestick (Hollow)</ChartStyleName><PricingAxis>Linear</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>false</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>ThreeMonth</TimePeriod><StartDate>2012-02-14T16:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>Daily</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                             };

            // Unlike the other chart contexts, this one sets no Symbol property; its only symbol
            // is the one inside the CurrentView XML.
            _collierFirstChartContext = new Context { ["CurrentView"] = "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Pemberton View 1</ViewName><Symbol>AAPL</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Minute</BarScaleValue><BarInterval>1</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr>ComparisonIndicatorHelper`.NDX|255,25,98,200|2|Solid|`70ea67f8-09ef-45bc-89ba-272017e9fb04~BollingerBandHelper`255,121,179,253|1|Solid|Close|20|2|0.5|`c29229f9-f984-4b50-9226-909540bf9774~DirectionalMovementHelper`255,255,255,0|1|Solid|14|`3b677996-4293-4f1e-9356-65fa28a6bcb2~ADXRHelper`255,128,128,128|1|Solid|14|`96493d64-844f-4afa-8b13-cb3fba946154~DIPlusHelper`255,0,169,101|1|Solid|14|`93f87681-977a-4831-be54-806462c14ced~DIMinusHelper`255,255,42,0|1|Solid|14|`3a660019-dabf-44c4-b313-fa54f4fc7559~CMFHelper`255,181,117,65|1|Histogram|15|OscillatorSettings;False;255,25,98,200;0;255,255,42,0;0;0|`7eb2d960-865d-4e0a-9ec1-ad9d3640f208~</IndicatorsStr><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>OHLC</ChartStyleName><PricingAxis>Percent</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>true</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>Today</TimePeriod><StartDate>2012-05-14T00:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>OneMinute</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>" };
            _collierSecondChartContext = new Context
                                             {
                                                 Symbol = ".SPX",
                                                 ["CurrentView"] =
                                                     "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Pemberton View 2</ViewName><Symbol>.SPX</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Minute</BarScaleValue><BarInterval>1</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr /><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>OHLC</ChartStyleName><PricingAxis>Linear</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>true</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>Today</TimePeriod><StartDate>2012-05-14T00:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>OneMinute</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                             };
            _collierThirdChartContext = new Context
                                            {
                                                Symbol = "VIX",
                                                ["CurrentView"] =
                                                    "<?xml version=\"1.0\" encoding=\"utf-16\"?><ChartPreference xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ViewName>Pemberton View 3</ViewName><Symbol>VIX</Symbol><SaveOptions><SaveChartSettings>true</SaveChartSettings><SaveTimeFrequency>true</SaveTimeFrequency><SaveEvents>true</SaveEvents><SaveIndicators>true</SaveIndicators></SaveOptions><ShowTabHeader>false</ShowTabHeader><Preferences><Preference><Name>Today</Name><BarScaleValue>Minute</BarScaleValue><BarInterval>1</BarInterval><IsHistorySliderExpanded>false</IsHistorySliderExpanded><IndicatorsStr /><ShowSplits>false</ShowSplits><ShowEarnings>false</ShowEarnings><ShowDividends>false</ShowDividends><ShowTaxLots>false</ShowTaxLots><ShowSupportAndResistance>false</ShowSupportAndResistance><ShowStops>false</ShowStops><ChartSettings><ChartStyleName>Mountain</ChartStyleName><PricingAxis>Linear</PricingAxis><ShowExtendedHours>false</ShowExtendedHours><ShowWatermark>true</ShowWatermark><ShowVolume>false</ShowVolume><ShowPreviousClose>false</ShowPreviousClose><ShowPriceVolumeDistribution>false</ShowPriceVolumeDistribution><UpBarsBrush><A>255</A><R>0</R><G>128</G><B>0</B><ScA>1</ScA><ScR>0</ScR><ScG>0.215860531</ScG><ScB>0</ScB></UpBarsBrush><DownBarsBrush><A>255</A><R>255</R><G>0</G><B>0</B><ScA>1</ScA><ScR>1</ScR><ScG>0</ScG><ScB>0</ScB></DownBarsBrush><GridLineOpacity>0.5</GridLineOpacity><WatermarkOpacity>0.5</WatermarkOpacity></ChartSettings><TimeScale><TimePeriod>Today</TimePeriod><StartDate>2012-05-14T00:00:00</StartDate><EndDate>2012-05-14T16:00:00</EndDate><FrequencyScale>OneMinute</FrequencyScale><CustomFrequency>3</CustomFrequency></TimeScale><DrawingObjects /></Preference></Preferences></ChartPreference>"
                                            };
        }

        /// <summary>
        /// Makes the given layout the active one and returns the live instance. It deactivates
        /// whatever is active and registers and stores the properties if the list does not yet hold
        /// them. It then reuses the current instance when its Type string matches, or builds a new
        /// one from that string, and finally activates it. Passing the properties that are already
        /// active deactivates and reactivates the same instance.
        /// </summary>
        public ILayout GetLayout(LayoutProperties properties)
        {
            // Deactivation comes first, even when the same instance is reused below, so each
            // ActivateLayout on a running layout follows a DeactivateLayout.
            if (CurrentLayout != null)
            {
                CurrentLayout.DeactivateLayout();
            }
            // Membership uses whatever equality LayoutProperties defines. Only properties not
            // already in the list are appended and sent to storage, so choosing a loaded layout
            // writes nothing here.
            if (!Layouts.Contains(properties))
            {
                Layouts.Add(properties);

                // Save the newly added layout
                var saveLayout = new Request<LayoutProperties, bool>(properties);
                // No callback is passed, so a storage failure is not reported and the entry stays
                // in Layouts either way.
                saveLayout.Invoke(_layoutStorage);
            }

            // Comparing Type strings decides reuse. All nine built-ins share the same
            // ToolWindowLayout type name, so switching between them only swaps Properties on one
            // live instance instead of creating a new object.
            if (CurrentLayout != null && CurrentLayout.Properties.Type == properties.Type)
            {
                CurrentLayout.Properties = properties;
            }
            else
            {
                // The Type string is a fully qualified type name handed to ClassFactory, and the
                // object it returns must implement ILayout. Properties are assigned before
                // CurrentLayout is switched, so the new instance never becomes current without
                // them.
                var layout = ClassFactory.CreateInstance<ILayout>(properties.Type);
                layout.Properties = properties;
                CurrentLayout = layout;
            }
            // Activation runs last in both branches, once Properties holds the requested layout.
            CurrentLayout.ActivateLayout();

            return CurrentLayout;
        }

        /// <summary>
        /// Deactivates the active layout but leaves CurrentLayout set, so a later GetLayout
        /// deactivates it again before switching. CurrentLayout must not be null here, or the call
        /// throws a NullReferenceException.
        /// </summary>
        public void DeactivateLayout()
        {
            CurrentLayout.DeactivateLayout();
        }

        /// <summary>
        /// Removes a deletable layout by exact name. Nothing happens when no entry has that name or
        /// when the first match has IsDeletable false. If the active layout carries the name, it is
        /// deactivated and CurrentLayout is cleared before the entry leaves the list. A request
        /// keyed by the name then goes to storage.
        /// </summary>
        public void DeleteLayout(string name)
        {
            // Takes the first entry whose Name matches by string.Equals, which is ordinal and
            // case-sensitive. With duplicate names only the first entry is removed: two entries
            // named Quick Trade leave the second in place.
            LayoutProperties deletable = Layouts.Where(layout => layout.Name.Equals(name)).FirstOrDefault();
            if (deletable != null && deletable.IsDeletable)
            {
                // Matching is by name, not by reference, so an active layout whose properties are
                // a different object with the same name is still shut down.
                if (CurrentLayout != null && CurrentLayout.Properties.Name.Equals(name))
                {
                    CurrentLayout.DeactivateLayout();
                    CurrentLayout = null;
                }
                // The list changes before storage is asked, and no callback is passed, so the
                // in-memory removal stands whatever storage does.
                Layouts.Remove(deletable);

                var remove = new Request<string, bool>(deletable.Name);
                remove.Invoke(_layoutStorage);
            }
        }

        /// <summary>
        /// Clears IsDefault on every listed layout that has it and stores each such change, then
        /// sets the flag on the argument and stores that. If the argument is already the listed
        /// default, it is cleared, stored, set and stored again, which makes two writes. The
        /// argument need not be in Layouts; if it is not, it becomes default without joining the
        /// list.
        /// </summary>
        public void MakeLayoutDefault(LayoutProperties newDefaultLayout)
        {
            // The loop changes only properties of the items, never the collection itself, so
            // enumerating with foreach does not conflict with the updates.
            foreach (var layout in Layouts)
            {
                if (layout.IsDefault)
                {
                    layout.IsDefault = false;
                    var updateLayoutToNotBeDefault = new Request<LayoutProperties, bool>(layout);
                    updateLayoutToNotBeDefault.Invoke(_layoutStorage);
                }
            }
            // The flag is set after the loop, so the argument ends with IsDefault true and no
            // other listed layout keeps it.
            newDefaultLayout.IsDefault = true;
            var updateNewLayoutToBeDefault = new Request<LayoutProperties, bool>(newDefaultLayout);
            updateNewLayoutToBeDefault.Invoke(_layoutStorage);
        }

        /// <summary>
        /// Starts a load by sending an empty name list with NamesResponse as the callback.
        /// Everything else, including clearing Layouts, happens in the callbacks, so Layouts keeps
        /// its old content until the names response arrives.
        /// </summary>
        public void LoadLayouts()
        {
            var names = new List<string>();
            // The empty list is the request's parameter; NamesResponse reads the names from the
            // response's Params and not from this local.
            var request = new Request<IList<string>, bool>(names, NamesResponse);
            request.Invoke(_layoutStorage);
        }

        /// <summary>
        /// Delegates to the active layout, so CurrentLayout must be set. This method does not touch
        /// Layouts or call the storage service itself.
        /// </summary>
        public void SaveLayout()
        {
            CurrentLayout.SaveLayout();
        }

        /// <summary>
        /// Handles the name list. A true Result with at least one name sends one fetch per name.
        /// Anything else, a false Result or an empty list, rebuilds the nine defaults, records the
        /// introduced names as already added and stores every default. Example: Result true with
        /// zero names seeds the defaults just as a false Result does.
        /// </summary>
        public void NamesResponse(Response<IList<string>, bool> result)
        {
            // Clearing first means both branches rebuild the list from scratch, which drops
            // anything added earlier, including entries added through GetLayout.
            Layouts.Clear();
            // Params is counted only when Result is true, because of the short-circuit order.
            if (result.Result && result.Params.Count > 0)
            {
                // The counter is set to the full count before the first fetch is sent, so a
                // response that arrives while this loop is still running cannot bring it to zero
                // early. A name listed twice is counted and fetched twice.
                Interlocked.Exchange(ref _layoutsToLoad, result.Params.Count);
                foreach (string name in result.Params)
                {
                    // Each fetch carries one name and routes its answer to LayoutResponse. Layouts
                    // are appended in the order the answers arrive, which need not match the name
                    // order.
                    var getter = new Request<string, LayoutProperties>(name, LayoutResponse);
                    getter.Invoke(_layoutStorage);
                }
            } else
            {
                // The seeding order sets the list order, from Market Monitor first to the hi-res
                // trader layout last. Market Monitor is the only one built with IsDefault true.
                Layouts.Add(GetDefaultMarketMonitorLayout());
                Layouts.Add(GetDefaultPortfolioMonitorLayout());
                Layouts.Add(GetDefaultTechnicalLayout());
                Layouts.Add(GetDefaultOptionTraderLayout());
                Layouts.Add(GetDefaultQuickTradeLayout());
                Layouts.Add(GetDefaultMultiTradeLayout());
                Layouts.Add(GetDefaultMarketMoversLayout());
                Layouts.Add(GetDefaultCollierTechnicalLayout());
                Layouts.Add(GetDefaultKirkmanTraderLayout());

                // On a fresh seed, every introduced name the builder knows is recorded in the
                // preferences. The merge in LayoutResponse then skips it later, instead of adding
                // a second copy of a layout that is already among the defaults.
                foreach (var introducedLayout in _newLayoutsIntroduced)
                {
                    if (_layoutPreferences.NewlyAddedLayouts == null)
                    {
                        _layoutPreferences.NewlyAddedLayouts = new ObservableCollection<string>();
                    }
                    // The returned layout only tests whether the name is known and is then
                    // discarded; a name GetDefaultLayout does not handle is not recorded.
                    var layoutProperties = GetDefaultLayout(introducedLayout);
                    if(layoutProperties != null)
                    {
                        _layoutPreferences.NewlyAddedLayouts.Add(introducedLayout);
                    }
                }

                // Every seeded default goes to storage so that the next LoadLayouts returns names.
                foreach (LayoutProperties layoutProperties in Layouts)
                {
                    var save = new Request<LayoutProperties, bool>(layoutProperties);
                    save.Invoke(_layoutStorage);
                    // DirtyFlag is cleared right after each request is sent, without waiting for
                    // any result.
                    layoutProperties.DirtyFlag = false;
                }
            }
        }

        /// <summary>
        /// Handles one fetched layout. When the counter reaches zero, each introduced name not yet
        /// in the preferences is built, appended, recorded and stored, so an existing stored set
        /// picks up new built-ins once.
        /// </summary>
        public void LayoutResponse(Response<string, LayoutProperties> result)
        {
            // A null Result counts as a failed fetch: nothing is added, but the response still
            // counts toward completion below.
            if (result.Result != null)
            {
                Layouts.Add(result.Result);
            }
            // The decrement runs for every response, found or not, so a failed fetch does not hold
            // back the merge.
            Interlocked.Decrement(ref _layoutsToLoad);

            // Example with two names fetched: the first response leaves the counter at 1 and does
            // nothing more. The second brings it to 0 and, with preferences present and Option
            // Trader listed, runs the merge below.
            if(_layoutsToLoad == 0 && _layoutPreferences != null && _newLayoutsIntroduced.Count > 0)
            {
                if (_layoutPreferences.NewlyAddedLayouts == null)
                {
                    _layoutPreferences.NewlyAddedLayouts = new ObservableCollection<string>();
                }
                foreach(var newLayout in _newLayoutsIntroduced)
                {
                    // The preference list decides, not the contents of Layouts. A name recorded
                    // earlier is never added again, even if that layout was deleted later. A name
                    // not yet recorded is added even if a fetched layout already has that name.
                    if(!_layoutPreferences.NewlyAddedLayouts.Contains(newLayout))
                    {
                        // A fresh copy is built for each merge. It keeps its DirtyFlag true,
                        // because this path does not clear it.
                        var newlyAddedLayout = GetDefaultLayout(newLayout);
                        if(newlyAddedLayout != null)
                        {
                            Layouts.Add(newlyAddedLayout);
                            // Recording the name right after the add means each name is merged
                            // once across all future loads.
                            _layoutPreferences.NewlyAddedLayouts.Add(newLayout);
                            var save = new Request<LayoutProperties, bool>(newlyAddedLayout);
                            // Stored without a callback, like the seeded defaults.
                            save.Invoke(_layoutStorage);
                        }
                    }
                }
            }
        }

        #region Default Layouts

        /// <summary>
        /// Builds Market Monitor, the only seeded default with IsDefault true and the only one that
        /// leaves the right sidebar expanded. Four tools tile the main area. The trade and filters
        /// views are placed with ToolPlacement.Right and get only a size, with no position.
        /// </summary>
        private LayoutProperties GetDefaultMarketMonitorLayout()
        {
            // A fresh positions context per call, carrying a ContractName of WatchListView as well
            // as the view name; the shared _positionsContext has no such entry.
            var positions = new Context {["ViewName"] = "Positions", ["ContractName"] = "WatchListView"};

            var properties = new LayoutProperties
            {
                Name = "Market Monitor",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = true,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = false,
                Contents = new ObservableCollection<ToolProperties>
                               {
                                   new ToolProperties
                                       {
                                           // Tools tile a grid with a three-unit gutter. The quote
                                           // view spans x 3 to 267, so the next column starts at
                                           // 270. The chart runs down to y 393, and the account
                                           // browser starts at 396 and ends at 714, the same
                                           // bottom edge as the news view at 210 plus 504. The
                                           // first tool gets the highest ZIndex, counting down to
                                           // 0.
                                           ContractName = "QuoteView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 3),
                                           ToolSize = new Size(264, 194),
                                           ZIndex = 5
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "NewsView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 210),
                                           ToolSize = new Size(264, 504),
                                           ZIndex = 4
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "ChartView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(270, 3),
                                           ToolSize = new Size(717, 390),
                                           ZIndex = 3
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "AccountBrowserView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = positions,
                                           ToolPosition = new Point(270, 396),
                                           ToolSize = new Size(717, 318),
                                           ZIndex = 2
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "TradeView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Right,
                                           ToolContext = new Context(),
                                           ToolSize = new Size(264, 408),
                                           CanCollapse = true,
                                           CollapsedHeight = 339,
                                           ZIndex = 1
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "FiltersView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Right,
                                           ToolContext = new Context(),
                                           ToolSize = new Size(264, 300),
                                           ZIndex = 0
                                       }
                               },
                Context = new Context {Symbol = "SPY"},
                ExtendedProperties = string.Empty
            };
            return properties;
        }

        /// <summary>
        /// Builds Multi-Trade: news on the left, a multi-trade view above the account browser in
        /// the middle, and an alert setter above the alerts center on the right. Everything fits in
        /// 1257 by 714, since 993 plus 264 is 1257 and 3 plus 711 is 714.
        /// </summary>
        private LayoutProperties GetDefaultMultiTradeLayout()
        {
            var positions = new Context {["ViewName"] = "Positions", ["ContractName"] = "WatchListView"};
            var properties = new LayoutProperties
            {
                Name = "Multi-Trade",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = false,
                IsCustom = false,
                IsDeletable = true,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                {
                    new ToolProperties
                        {
                            // The middle column starts at 270 and its width of 720 ends at 990, so
                            // the right column starts at 993. 3 plus 327 is 330, so the account
                            // browser starts at 333, and its height of 381 reaches 714. On the
                            // right, the alert setter ends at 276 and can collapse to 202; the
                            // alerts center starts at 279 and opens with TabIndex 1.
                            ContractName = "NewsView",
                            IsLinked = false,
                            IsMaximized = false,
                            IsMinimized = false,
                            Location = ToolPlacement.Normal,
                            ToolContext = new Context(),
                            ToolPosition = new Point(3, 3),
                            ToolSize = new Size(264, 711),
                            ZIndex = 4
                        },
                    new ToolProperties
                        {
                            ContractName = "MultiTradeView",
                            IsLinked = false,
                            IsMaximized = false,
                            IsMinimized = false,
                            Location = ToolPlacement.Normal,
                            ToolContext = new Context(),
                            ToolPosition = new Point(270, 3),
                            ToolSize = new Size(720, 327),
                            ZIndex = 3
                        },
                    new ToolProperties
                        {
                            ContractName = "AccountBrowserView",
                            IsLinked = false,
                            IsMaximized = false,
                            IsMinimized = false,
                            Location = ToolPlacement.Normal,
                            ToolContext = positions,
                            ToolPosition = new Point(270, 333),
                            ToolSize = new Size(720, 381),
                            ZIndex = 2
                        },
                    new ToolProperties
                        {
                            ContractName = "SetAlertView",
                            IsLinked = true,
                            IsMaximized = false,
                            IsMinimized = false,
                            Location = ToolPlacement.Normal,
                            ToolContext = new Context(),
                            ToolPosition = new Point(993, 3),
                            ToolSize = new Size(264, 273),
                            CanCollapse = true,
                            CollapsedHeight = 202,
                            ZIndex = 1
                        },
                    new ToolProperties
                        {
                            ContractName = "AlertsCenterView",
                            IsLinked = false,
                            IsMaximized = false,
                            IsMinimized = false,
                            Location = ToolPlacement.Normal,
                            ToolContext = new Context {TabIndex = 1},
                            ToolPosition = new Point(993, 279),
                            ToolSize = new Size(264, 435),
                            ZIndex = 0
                        }
                },
                Context = new Context { Symbol = "SPY" },
                ExtendedProperties = string.Empty
            };
            return properties;
        }

        /// <summary>
        /// Builds Option Trader, the only layout GetDefaultLayout returns and so the one merged
        /// into older stored sets. Its account browser uses the shared _positionsContext, so every
        /// copy built here refers to that same context value.
        /// </summary>
        private LayoutProperties GetDefaultOptionTraderLayout()
        {
            var positions = new Context { ["ViewName"] = "Positions", ["ContractName"] = "WatchListView" };

            var properties = new LayoutProperties
            {
                Name = "Option Trader",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                {
                    new ToolProperties
                    {
                        // The left column is 597 wide. The account browser spans y 3 to 240, and
                        // the linked option chain starts at 243 and ends at 714. The analytics
                        // view begins at 603, which is 3 plus 597 plus 3, and fills the full 711
                        // height with a fixed symbol of its own instead of following the link.
                        ContractName = "AccountBrowserView",
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _positionsContext,
                        ToolPosition = new Point(3, 3),
                        ToolSize = new Size(597, 237),
                        ZIndex = 2
                    },
                    new ToolProperties
                    {
                        ContractName = "OptionChainView",
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(3, 243),
                        ToolSize = new Size(597, 471),
                        ZIndex = 1
                    },
                    new ToolProperties
                    {
                        ContractName = "OptionAnalyticsView",
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context { Symbol = "AAPL" },
                        ToolPosition = new Point(603, 3),
                        ToolSize = new Size(651, 711),
                        CanCollapse = true,
                        CollapsedHeight = 339,
                        ZIndex = 0
                    }
                },
                Context = new Context { Symbol = "AAPL" },
                ExtendedProperties = string.Empty
            };
            return properties;
        }

        /// <summary>
        /// Builds Portfolio Monitor with two AccountBrowserView tools that differ only in their
        /// contexts: one opens balances, the other positions. Unlike most defaults, it sets no
        /// layout-level Context.
        /// </summary>
        private LayoutProperties GetDefaultPortfolioMonitorLayout()
        {
            // Both contexts name a ContractName as well as a ViewName; they differ in which view
            // and contract the account browser opens.
            var balances = new Context { ["ViewName"] = "Balances", ["ContractName"] = "BalancesView" };
            var positions = new Context { ["ViewName"] = "Positions", ["ContractName"] = "WatchListView" };

            var properties = new LayoutProperties
            {
                Name = "Portfolio Monitor",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                               {
                                   new ToolProperties
                                       {
                                           // Three columns: 3 to 426, 429 to 990 and 993 to 1257.
                                           // The two left columns each hold a pair split at 339
                                           // and 342 that ends at 714. On the right, the quote
                                           // view ends at 197 and the trade view starts at 210.
                                           // That quote view is unlinked and has a fixed symbol of
                                           // its own.
                                           ContractName = "AccountBrowserView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = balances,
                                           ToolPosition = new Point(3, 3),
                                           ToolSize = new Size(423, 336),
                                           ZIndex = 5
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "OrderStatusView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 342),
                                           ToolSize = new Size(423, 372),
                                           ZIndex = 4
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "AccountBrowserView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = positions,
                                           ToolPosition = new Point(429, 3),
                                           ToolSize = new Size(561, 336),
                                           ZIndex = 3
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "NewsView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(429, 342),
                                           ToolSize = new Size(561, 372),
                                           ZIndex = 2
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "QuoteView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context { Symbol = "SPY"},
                                           ToolPosition = new Point(993, 3),
                                           ToolSize = new Size(264, 194),
                                           ZIndex = 1
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "TradeView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(993, 210),
                                           ToolSize = new Size(264, 408),
                                           CanCollapse = true,
                                           CollapsedHeight = 339,
                                           ZIndex = 0
                                       }
                               },
                ExtendedProperties = string.Empty
            };

            return properties;
        }

        /// <summary>
        /// Builds Technical Trends with eight tools. The two chart views sit side by side: the left
        /// one is linked to the shared symbol, and the right one is fixed to its own symbol.
        /// </summary>
        private LayoutProperties GetDefaultTechnicalLayout()
        {
            var positions = new Context {["ViewName"] = "Positions", ["ContractName"] = "WatchListView"};
            // Opens the filters view on a named filter and sub-filter instead of an empty context.
            var filters = new Context {["Filter"] = "Volume Movers", ["SubFilter"] = "Today"};

            var properties = new LayoutProperties
            {
                Name = "Technical Trends",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault= false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                               {
                                   new ToolProperties
                                       {
                                           // The trade view at (993, 3) is 408 tall but starts
                                           // collapsed with CollapsedHeight 339. 3 plus 339 is
                                           // 342, so the alerts center at 345 sits just below the
                                           // collapsed view and overlaps it only while it is
                                           // expanded. The left column splits into 3 to 197, 210
                                           // to 471 and 474 to 714. The charts end at 342, and the
                                           // option chain runs from 345 to 714.
                                           ContractName = "QuoteView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 3),
                                           ToolSize = new Size(264, 194),
                                           ZIndex = 7
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "AccountBrowserView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = positions,
                                           ToolPosition = new Point(3, 210),
                                           ToolSize = new Size(264, 261),
                                           ZIndex = 6
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "FiltersView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = filters,
                                           ToolPosition = new Point(3, 474),
                                           ToolSize = new Size(264, 240),
                                           ZIndex = 5
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "ChartView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(270, 3),
                                           ToolSize = new Size(360, 339),
                                           ZIndex = 4
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "ChartView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context { Symbol = "GOOG" },
                                           ToolPosition = new Point(633, 3),
                                           ToolSize = new Size(357, 339),
                                           ZIndex = 3
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "OptionChainView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(270, 345),
                                           ToolSize = new Size(720, 369),
                                           ZIndex = 2
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "TradeView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(993, 3),
                                           ToolSize = new Size(264, 408),
                                           IsCollapsed = true,
                                           CanCollapse = true,
                                           CollapsedHeight = 339,
                                           ZIndex = 1
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "AlertsCenterView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context { TabIndex = 1 },
                                           ToolPosition = new Point(993, 345),
                                           ToolSize = new Size(264, 369),
                                           ZIndex = 0
                                       }
                               },
                Context = new Context { Symbol = "AAPL" },
                ExtendedProperties = string.Empty
            };
            return properties;
        }

        /// <summary>
        /// Builds Quick Trade, which has two trade views; the second gets a context carrying
        /// IsSecondDefault so the two can be told apart.
        /// </summary>
        private LayoutProperties GetDefaultQuickTradeLayout()
        {
            var positions = new Context { ["ViewName"] = "Positions", ["ContractName"] = "WatchListView" };
            var trade = new Context { ["IsSecondDefault"] = true };

            var properties = new LayoutProperties
            {
                Name = "Quick Trade",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault= false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                               {
                                   new ToolProperties
                                       {
                                           // Order status spans x 270 to 723, and the first trade
                                           // view starts at 726. The second trade view starts at
                                           // 993 and its height of 408 ends at 411, so the filters
                                           // view starts at 414. The account browser is 720 wide
                                           // and runs under both order status and the first trade
                                           // view to x 990.
                                           ContractName = "QuoteView",
                                           IsLinked = true,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 3),
                                           ToolSize = new Size(264, 194),
                                           ZIndex = 6
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "NewsView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(3, 210),
                                           ToolSize = new Size(264, 504),
                                           ZIndex = 5
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "OrderStatusView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(270, 3),
                                           ToolSize = new Size(453, 408),
                                           ZIndex = 4
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "AccountBrowserView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = positions,
                                           ToolPosition = new Point(270, 414),
                                           ToolSize = new Size(720, 300),
                                           ZIndex = 3
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "TradeView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(726, 3),
                                           ToolSize = new Size(264, 408),
                                           CanCollapse = true,
                                           CollapsedHeight = 339,
                                           ZIndex = 2
                                       },
                                    new ToolProperties
                                       {
                                           ContractName = "TradeView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = trade,
                                           ToolPosition = new Point(993, 3),
                                           ToolSize = new Size(264, 408),
                                           CanCollapse = true,
                                           CollapsedHeight = 339,
                                           ZIndex = 1
                                       },
                                   new ToolProperties
                                       {
                                           ContractName = "FiltersView",
                                           IsLinked = false,
                                           IsMaximized = false,
                                           IsMinimized = false,
                                           Location = ToolPlacement.Normal,
                                           ToolContext = new Context(),
                                           ToolPosition = new Point(993, 414),
                                           ToolSize = new Size(264, 300),
                                           ZIndex = 0
                                       }
                               },
                Context = new Context { Symbol = "AAPL" },
                ExtendedProperties = string.Empty
            };
            return properties;
        }

        /// <summary>
        /// Builds Market Movers with three filters views stacked on the right: the first has an
        /// empty context, and the other two open preset highs and lows filters. It sets no
        /// layout-level Context, and its quote view is fixed to a symbol of its own.
        /// </summary>
        private LayoutProperties GetDefaultMarketMoversLayout()
        {
            // The two filter contexts differ only in the Filter value and share the same SubFilter
            // string.
            var highsFilterContext = new Context{["Filter"] = "52 Week Highs", ["SubFilter"] = "$5 - $20 Stocks"};
            var lowsFilterContext = new Context {["Filter"] = "52 Week Lows", ["SubFilter"] = "$5 - $20 Stocks"};

            var properties = new LayoutProperties
                                 {
                                     Name = "Market Movers",
                                     Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                                     IsDefault = false,
                                     IsDeletable = true,
                                     IsCustom = false,
                                     DirtyFlag = true,
                                     IsLeftSideBarCollapsed = true,
                                     IsRightSideBarCollapsed = true,
                                     Contents = new ObservableCollection<ToolProperties>
                                                    {
                                                        new ToolProperties
                                                            {
                                                                // The right column starts at 981, which is 270 plus
                                                                // 708 plus 3, and is 276 wide, so it ends at 1257
                                                                // like the other standard layouts. The filters split
                                                                // at 237 and 240, then 474 and 477, down to 714. The
                                                                // quote view is 606 tall and ends at 609 rather than
                                                                // 714.
                                                                ContractName = "QuoteView",
                                                                IsLinked = false,
                                                                IsMaximized = false,
                                                                IsMinimized = false,
                                                                Location = ToolPlacement.Normal,
                                                                ToolContext = new Context { Symbol = "AAPL" },
                                                                ToolPosition = new Point(3, 3),
                                                                ToolSize = new Size(264, 606),
                                                                ZIndex = 4
                                                            },
                                                        new ToolProperties
                                                            {
                                                                ContractName = "NewsView",
                                                                IsLinked = false,
                                                                IsMaximized = false,
                                                                IsMinimized = false,
                                                                Location = ToolPlacement.Normal,
                                                                ToolContext = new Context(),
                                                                ToolPosition = new Point(270, 3),
                                                                ToolSize = new Size(708, 711),
                                                                ZIndex = 3
                                                            },
                                                        new ToolProperties
                                                            {
                                                                ContractName = "FiltersView",
                                                                IsLinked = false,
                                                                IsMaximized = false,
                                                                IsMinimized = false,
                                                                Location = ToolPlacement.Normal,
                                                                ToolContext = new Context(),
                                                                ToolPosition = new Point(981, 3),
                                                                ToolSize = new Size(276, 234),
                                                                ZIndex = 2
                                                            },
                                                        new ToolProperties
                                                            {
                                                                ContractName = "FiltersView",
                                                                IsLinked = false,
                                                                IsMaximized = false,
                                                                IsMinimized = false,
                                                                Location = ToolPlacement.Normal,
                                                                ToolContext = highsFilterContext,
                                                                ToolPosition = new Point(981, 240),
                                                                ToolSize = new Size(276, 234),
                                                                ZIndex = 1
                                                            },
                                                        new ToolProperties
                                                            {
                                                                ContractName = "FiltersView",
                                                                IsLinked = false,
                                                                IsMaximized = false,
                                                                IsMinimized = false,
                                                                Location = ToolPlacement.Normal,
                                                                ToolContext = lowsFilterContext,
                                                                ToolPosition = new Point(981, 477),
                                                                ToolSize = new Size(276, 237),
                                                                ZIndex = 0
                                                            }
                                                    },
                                     ExtendedProperties = string.Empty
                                 };

            // Rewrites the ZIndex values above from list order. For these five tools it yields 4,
            // 3, 2, 1, 0, the same as the literals, and a tool inserted later still gets a
            // consistent order without editing each literal.
            AutoAssignZIndexToToolsInLayout(properties);
            return properties;
        }

        /// <summary>
        /// Builds the hi-res technical layout, filling 1890 by 936. On the left, a tall column
        /// holds quote and positions. In the middle, one large linked chart sits above two
        /// fixed-symbol charts. On the right, news sits above a linked option chain.
        /// </summary>
        private LayoutProperties GetDefaultCollierTechnicalLayout()
        {
            var properties = new LayoutProperties
            {
                Name = "Pemberton Technical (Hi-Res)",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                {
                    new ToolProperties
                    {
                        // The positions view runs from y 210 to 936. The big chart spans x 270 to
                        // 1152 and y 3 to 534, and the two lower charts start at 537 and split at
                        // 708 and 711. The right column starts at 1155, with news ending at 387
                        // and the option chain running from 390 to 936. Only the first chart is
                        // linked; the other two keep the symbols in their contexts.
                        ContractName = "QuoteView",
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(3, 3),
                        ToolSize = new Size(264, 194),
                        ZIndex = 6
                    },
                    new ToolProperties
                    {
                        ContractName = "AccountBrowserView",
                        CanCollapse  = false,
                        IsCollapsed  = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _positionsContext,
                        ToolPosition = new Point(3, 210),
                        ToolSize = new Size(264, 726),
                        ZIndex = 5
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _collierFirstChartContext,
                        ToolPosition = new Point(270, 3),
                        ToolSize = new Size(882, 531),
                        ZIndex = 4
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _collierSecondChartContext,
                        ToolPosition = new Point(270, 537),
                        ToolSize = new Size(438, 399),
                        ZIndex = 3
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _collierThirdChartContext,
                        ToolPosition = new Point(711, 537),
                        ToolSize = new Size(441, 399),
                        ZIndex = 2
                    },
                    new ToolProperties
                    {
                        ContractName = "NewsView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(1155, 3),
                        ToolSize = new Size(735, 384),
                        ZIndex = 1
                    },
                    new ToolProperties
                    {
                        ContractName = "OptionChainView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(1155, 390),
                        ToolSize = new Size(735, 546),
                        ZIndex = 0
                    }
                },
                Context = new Context { Symbol = "AAPL" },
                ExtendedProperties = string.Empty
            };
            // Reassigns ZIndex from list order, giving 6 down to 0 for these seven tools, which
            // matches the literals.
            AutoAssignZIndexToToolsInLayout(properties);
            return properties;
        }

        /// <summary>
        /// Builds the hi-res trader layout, the largest default at thirteen tools. News and two
        /// quote views sit on the left, and a two-by-two chart grid sits above the account browser.
        /// On the right are two collapsed trade views, a linked option chain and the two alert
        /// tools.
        /// </summary>
        private LayoutProperties GetDefaultKirkmanTraderLayout()
        {
            var properties = new LayoutProperties
            {
                Name = "Halvorsen Trader (Hi-Res)",
                Type = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout",
                IsDefault = false,
                IsDeletable = true,
                IsCustom = false,
                DirtyFlag = true,
                IsLeftSideBarCollapsed = true,
                IsRightSideBarCollapsed = true,
                Contents = new ObservableCollection<ToolProperties>
                {
                    new ToolProperties
                    {
                        // The left column spans x 3 to 267, with news ending at 522 and quote
                        // views at 525 and 732. The charts sit at x 270 and 813, each 345 tall, in
                        // rows at 3 and 351, and the account browser runs from x 270 to 1356 and y
                        // 699 to 936. The right area starts at 1359. Both trade views start
                        // collapsed to 339, so the option chain begins at 345 and the alert tools
                        // at 663 run to 936. None of the four charts is linked.
                        ContractName = "NewsView",
                        CanCollapse  = false,
                        IsCollapsed  = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(3, 3),
                        ToolSize = new Size(264, 519),
                        ZIndex = 12
                    },
                    new ToolProperties
                    {
                        ContractName = "QuoteView",
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(3, 525),
                        ToolSize = new Size(264, 194),
                        ZIndex = 11
                    },
                    new ToolProperties
                    {
                        ContractName = "QuoteView",
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context { Symbol = "GOOG"},
                        ToolPosition = new Point(3, 732),
                        ToolSize = new Size(264, 194),
                        ZIndex = 10
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _kirkmanFirstChartContext,
                        ToolPosition = new Point(270, 3),
                        ToolSize = new Size(540, 345),
                        ZIndex = 9
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _kirkmanSecondChartContext,
                        ToolPosition = new Point(270, 351),
                        ToolSize = new Size(540, 345),
                        ZIndex = 8
                    },
                    new ToolProperties
                    {
                        ContractName = "AccountBrowserView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _positionsContext,
                        ToolPosition = new Point(270, 699),
                        ToolSize = new Size(1086, 237),
                        ZIndex = 7
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _kirkmanThirdChartContext,
                        ToolPosition = new Point(813, 3),
                        ToolSize = new Size(543, 345),
                        ZIndex = 6
                    },
                    new ToolProperties
                    {
                        ContractName = "ChartView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _kirkmanFourthChartContext,
                        ToolPosition = new Point(813, 351),
                        ToolSize = new Size(543, 345),
                        ZIndex = 5
                    },
                    new ToolProperties
                    {
                        ContractName = "TradeView",
                        IsCollapsed = true,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(1359, 3),
                        ToolSize = new Size(264, 408),
                        CanCollapse = true,
                        CollapsedHeight = 339,
                        ZIndex = 4
                    },
                    new ToolProperties
                    {
                        ContractName = "TradeView",
                        IsCollapsed = true,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = _kirkmanSecondTradeContext,
                        ToolPosition = new Point(1626, 3),
                        ToolSize = new Size(264, 408),
                        CanCollapse = true,
                        CollapsedHeight = 339,
                        ZIndex = 3
                    },
                    new ToolProperties
                    {
                        ContractName = "OptionChainView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(1359, 345),
                        ToolSize = new Size(531, 315),
                        ZIndex = 2
                    },
                    new ToolProperties
                    {
                        ContractName = "SetAlertView",
                        CanCollapse = true,
                        IsCollapsed = false,
                        IsLinked = true,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context(),
                        ToolPosition = new Point(1359, 663),
                        ToolSize = new Size(264, 273),
                        ZIndex = 1
                    },
                    new ToolProperties
                    {
                        ContractName = "AlertsCenterView",
                        CanCollapse = false,
                        IsCollapsed = false,
                        IsLinked = false,
                        IsMaximized = false,
                        IsMinimized = false,
                        Location = ToolPlacement.Normal,
                        ToolContext = new Context {TabIndex = 1},
                        ToolPosition = new Point(1626, 663),
                        ToolSize = new Size(264, 273),
                        ZIndex = 0
                    }
                },
                Context = new Context { Symbol = "AAPL" },
                ExtendedProperties = string.Empty
            };
            // With thirteen tools the reassignment yields 12 down to 0, the same as the literals.
            AutoAssignZIndexToToolsInLayout(properties);
            return properties;
        }

        #endregion


        /// <summary>
        /// Maps an introduced layout name to a freshly built copy. Only Option Trader is known; any
        /// other name, including null, returns null, which both response handlers treat as nothing
        /// to add.
        /// </summary>
        private LayoutProperties GetDefaultLayout(string layoutName)
        {
            switch (layoutName)
            {
                // A new built-in that existing stored sets should gain needs a case here and its
                // name in _newLayoutsIntroduced.
                case "Option Trader":
                    return GetDefaultOptionTraderLayout();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives the first tool in Contents the highest ZIndex, Count minus one, and each later
        /// tool one less, ending at 0 for the last. Example: three tools get 2, 1, 0. An empty
        /// Contents starts at -1 and the loop does nothing; Contents must not be null.
        /// </summary>
        private void AutoAssignZIndexToToolsInLayout(LayoutProperties layout)
        {
            int initialZIndex = layout.Contents.Count - 1;

            foreach (var tool in layout.Contents)
            {
                tool.ZIndex = initialZIndex;
                initialZIndex--;
            }
        }
    }
}
