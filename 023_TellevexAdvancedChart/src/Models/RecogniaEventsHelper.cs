/*
 * Plots Recognia events as glyphs in a dedicated chart pane. PlotIndicator returns any glyphs from
 * the previous plot to a pool, copies RecogniaEvents into the descriptor, then finds or creates
 * the pane. It adds synthetic bars so the latest event end date fits on the chart. It then groups
 * events by bar, builds view models for each group, and stacks their glyphs on that bar. The pane
 * and the pool are kept between calls. RemovePlot takes glyphs off the pane last used, and
 * RemoveIndicator drops the synthetic bars this helper added. ErrorMessage and the contents of
 * RecogniaEvents are read at the moment PlotIndicator runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Enums;
using ChartPane = Tellevex.WealthLab.Chart.UserControls.ChartPane;

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// With the NonShared policy, each import gets its own instance, so the glyph pool and the
    /// target pane are never shared between charts.
    /// </summary>
    [Export(typeof(RecogniaEventsHelper))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecogniaEventsHelper : IndicatorHelper
    {
        /// <summary>
        /// Pane used by the last PlotIndicator call. It stays null until the first plot, and
        /// RemovePlot does nothing while it is null.
        /// </summary>
        private ChartPane _target;
        /// <summary>
        /// Glyphs recycled from the previous plot. CreateGlyph takes them from the front before it
        /// allocates new ones.
        /// </summary>
        private List<RecogniaEventGlyph> _glyphPool;

        /// <summary>
        /// The three parameter arrays are empty, so this indicator takes no user parameters.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { };
        private readonly string[] _paramLabels = new string[] { };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { };

        public RecogniaEventsHelper()
        {
            RecogniaEvents = new List<RecogniaEventModel>();
            _glyphPool = new List<RecogniaEventGlyph>();
        }

        /// <summary>
        /// Because of AllowDefault this may be null when nothing is exported; it is handed
        /// unchanged to every view model.
        /// </summary>
        [Import(AllowDefault = true)] public RecogniaEventMarkupHelper RecogniaEventMarkupHelper { get; set; }

        public override string FriendlyName
        {
            get { return "Recognia Events"; }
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

        public List<RecogniaEventModel> RecogniaEvents { get; private set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Always returns exactly one descriptor, which wraps this helper and the given parameters.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var descriptors = new List<IndicatorDescriptor>();
            var desc = new RecogniaEventsDescriptor(this, parameters);
            descriptors.Add(desc);
            return descriptors;
        }

        /// <summary>
        /// Does nothing; all drawing happens in PlotIndicator.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)

        {
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            if (Chart == null || Chart.Bars == null)
                return;

            var bars = Chart.Bars;
            var desc = indDesc as RecogniaEventsDescriptor;
            if (desc == null)
                return;

            // clean up old glyphs if any back into our pool.
            _glyphPool.AddRange(desc.EventGlyphs);
            // Once the glyphs are added to the pool, the pool owns them. Clearing both lists keeps
            // repeated plots from adding duplicate glyphs or events.
            desc.EventGlyphs.Clear();
            desc.Events.Clear();

            RecogniaEvents.ForEach(evt => desc.Events.Add(evt));

            // An existing pane with this moniker is reused. Otherwise the pane goes in at index 2
            // when the volume pane is shown, or 1 when it is not.
            _target = CreateTargetPane("Technical Analysis", (Chart.IsVolumePaneVisible) ? 2 : 1);

            _target.PaneName = "TECHNICAL ANALYSIS";
            _target.NeedRightMarginLabel = false;
            _target.IsHorizontalLinesVisible = false;
            _target.IsPaneNameVisible = true;

            _target.PlotIndicator(null, desc, true);

            if (_target != null)
            {
                // An error message takes priority over events, so nothing is plotted and pooled
                // glyphs stay unused.
                if (!string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    _target.ShowHideMessage(true, ErrorMessage);
                }
                else if (desc.Events.Count > 0)
                {
                    _target.ShowHideMessage(false, string.Empty);

                    // If the bars still carry the count recorded at the last plot, the bars this
                    // descriptor added are taken off first. The loop below then recounts from the
                    // real data instead of stacking more bars on each replot.
                    if (desc.LastSyntheticBars == bars.SyntheticBars)
                        Chart.Bars.SyntheticBars -= desc.SyntheticBars;

                    int syntheticBars = 0;
                    // Uses only the date part of the latest event end, so time of day never forces
                    // an extra bar.
                    var maxTimeFrameDate = desc.Events.Max(item => item.RecogniaEvent.EndDate.Date);
                    var latestDataDate = bars.Date[Chart.Bars.Count - 1];
                    // Appends one synthetic bar at a time until the last bar's date reaches the
                    // latest event date. For example, if the last bar is dated day D and an event
                    // ends on D+3, bars are added until the last date is at least D+3.
                    while (maxTimeFrameDate > latestDataDate)
                    {
                        Chart.Bars.SyntheticBars += 1;
                        syntheticBars++;
                        latestDataDate = Chart.Bars.Date[Chart.Bars.Count - 1];
                    }

                    // Records the total on the bars so the next plot can detect that nothing
                    // changed. It also records this descriptor's own share, which RemoveIndicator
                    // checks.
                    desc.LastSyntheticBars = Chart.Bars.SyntheticBars;
                    desc.SyntheticBars = syntheticBars;

                    // Events that convert to the same bar index share one group, and therefore one
                    // stack of glyphs.
                    var eventGroups = desc.Events.GroupBy(evt => bars.ConvertDateToBar(evt.RecogniaEvent.EndDate.Date,
                                                                                         false)).
                        Select(groupedEvents => groupedEvents).ToList();

                    // Sorts the groups by ascending bar index so glyphs are produced left to
                    // right.
                    eventGroups.Sort((group1, group2) => group1.Key.CompareTo(group2.Key));

                    eventGroups.ForEach(group =>
                                              {
                                                  var evts = group.ToList();

                                                  // Within a bar, events are ordered by end date,
                                                  // which sets the order of the stacked glyphs.
                                                  evts.Sort((event1, event2) => event1.RecogniaEvent.EndDate.CompareTo(event2.RecogniaEvent.EndDate));
                                                  var viewModels = new List<RecogniaEventViewModel>();
                                                  var candlesticks = evts.Where(evt => !evt.RecogniaEvent.IsTechnicalEvent).ToList();
                                                  var technicals = evts.Where(evt => evt.RecogniaEvent.IsTechnicalEvent).ToList();
                                                  // With four or more candlestick events, those
                                                  // collapse into one view model. Technical events
                                                  // then collapse into one model only when there are
                                                  // more than two; otherwise each gets its own.
                                                  // Examples: 5 candlesticks plus 2 technicals give 3
                                                  // models, 3 candlesticks plus 1 technical give 1
                                                  // combined model, and 2 plus 1 give 3 models.
                                                  if (candlesticks.Count >= 4)
                                                  {
                                                      viewModels.Add(CreateRecogniaEventViewModel(desc, candlesticks));

                                                      if (technicals.Count > 2)
                                                          viewModels.Add(CreateRecogniaEventViewModel(desc, technicals));
                                                      else
                                                          technicals.ForEach(evt => viewModels.Add(CreateRecogniaEventViewModel(desc,
                                                                                                      new List
                                                                                                          <RecogniaEventModel>
                                                                                                          {
                                                                                                              evt
                                                                                                          })));
                                                  }
                                                  else if (evts.Count >= 4)
                                                  {
                                                      viewModels.Add(CreateRecogniaEventViewModel(desc, evts));
                                                  }
                                                  else
                                                  {
                                                      evts.ForEach(
                                                          evt =>
                                                              viewModels.Add(CreateRecogniaEventViewModel(desc,
                                                                                                          new List
                                                                                                              <
                                                                                                              RecogniaEventModel
                                                                                                              >
                                                                                                              {
                                                                                                                  evt
                                                                                                              })));
                                                  }

                                                  // The group key is the bar index on which these
                                                  // glyphs are placed.
                                                  desc.EventGlyphs.AddRange(CreateGlyphsOnBar(viewModels, group.Key));
                                              });

                    // Glyphs are drawn only after every group is built.
                    desc.EventGlyphs.ForEach(glyph => _target.PlotIndicator(glyph, desc, true));
                }
                else
                {
                    _target.ShowHideMessage(true, "There are currently no technical events available for this security.");
                }
            }
        }

        public override IndicatorDescriptor CreateIndicatorDescriptor(object[] parameters)
        {
            return new RecogniaEventsDescriptor(this, parameters);
        }

        /// <summary>
        /// Stacks glyphs vertically in steps of 19. Three models get offsets 19, 0 and -19. Two get
        /// 9 and -10, because 19/2 is integer division. One model sits at 0, and an empty list
        /// yields no glyphs.
        /// </summary>
        private List<RecogniaEventGlyph> CreateGlyphsOnBar(List<RecogniaEventViewModel> viewModels, int bar)
        {
            var glyphs = new List<RecogniaEventGlyph>();

            if (viewModels.Count > 1)
            {
                var offset = 19;
                var yoffset = (viewModels.Count == 3)
                                  ? offset
                                  : (viewModels.Count == 2) ? offset / 2 : 0;
                foreach (var viewModel in viewModels)
                {
                    glyphs.Add(CreateGlyph(viewModel, bar, yoffset));
                    yoffset = yoffset - offset;
                }
            }
            else if (viewModels.Count == 1)
            {
                glyphs.Add(CreateGlyph(viewModels[0], bar, 0));
            }

            return glyphs;
        }

        /// <summary>
        /// A pooled glyph gets new Data and a new Location, so nothing from its previous use
        /// remains. Both paths place the glyph at the same location.
        /// </summary>
        private RecogniaEventGlyph CreateGlyph(RecogniaEventViewModel viewModel, int bar, double yoffset)
        {
            RecogniaEventGlyph glyph;
            if (_glyphPool.Count > 0)
            {
                glyph = _glyphPool[0];
                _glyphPool.RemoveAt(0);
                glyph.Data = viewModel;
                glyph.Location = new GlyphLocation(bar, 25) { PreferredYOffset = yoffset };
            }
            else
                glyph = new RecogniaEventGlyph(viewModel) { Location = new GlyphLocation(bar, 25) { PreferredYOffset = yoffset } };

            return glyph;
        }

        /// <summary>
        /// Builds a fresh view model on every call and satisfies its imports through
        /// ServiceManager. It shares the descriptor's preference and trend lines, and sets
        /// IsTimeFrameMatch on each event model itself, so that flag also changes in the
        /// descriptor's list.
        /// </summary>
        private RecogniaEventViewModel CreateRecogniaEventViewModel(RecogniaEventsDescriptor desc,
                                                                    List<RecogniaEventModel> events)
        {
            var viewModel = new RecogniaEventViewModel();
            ServiceManager.SatisfyImportsOnce(viewModel);
            viewModel.IndicatorManager = Chart.Indicators;
            viewModel.RecogniaEventMarkupHelper = RecogniaEventMarkupHelper;
            viewModel.RecogniaPreference = desc.RecogniaPreference;
            viewModel.RecogniaTrendLines = desc.RecogniaTrendLines;
            viewModel.RecogniaEvents.Clear();
            events.ForEach(evt =>
                               {
                                   evt.IsTimeFrameMatch = IsTimeFrameMatch(evt.RecogniaEvent, Chart == null ? null : Chart.Bars);
                                   viewModel.RecogniaEvents.Add(evt);
                               });
            return viewModel;
        }


        /// <summary>
        /// Returns the first pane whose Monikor matches exactly, so repeated plots reuse one pane
        /// instead of creating another.
        /// </summary>
        protected internal ChartPane CreateTargetPane(string monikor, int index)
        {
            foreach (ChartPane chartPane in Chart.Panes)
            {
                if (chartPane.Monikor == monikor)
                    return chartPane;
            }

            return Chart.CreatePane(28, monikor, index);
        }

        /// <summary>
        /// Descriptors of any other type are ignored. The glyphs stay in the descriptor's list, and
        /// the next PlotIndicator moves them back into the pool.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            RecogniaEventsDescriptor desc;
            if ((desc = indDesc as RecogniaEventsDescriptor) == null)
                return;

            if (_target != null)
                desc.EventGlyphs.ForEach(glyph => _target.RemovePlot(glyph));
        }

        public override void RemoveIndicator(IndicatorDescriptor indDesc)
        {
            var desc = indDesc as RecogniaEventsDescriptor;
            // Only descriptors that actually added synthetic bars trigger RemoveSyntheticBars, and
            // this happens before the base removal.
            if (desc != null && desc.SyntheticBars > 0)
                RemoveSyntheticBars();
            base.RemoveIndicator(indDesc);
        }

        /// <summary>
        /// Returns true only for a Daily event on Daily bars or a Weekly event on Weekly bars. Any
        /// other period, or null bars, gives false.
        /// </summary>
        private bool IsTimeFrameMatch(RecogniaEvent evt, Bars bars)
        {
            if (bars == null)
                return false;

            switch (evt.PricePeriod)
            {
                case RecogniaEventPricePeriod.Daily:
                    return bars.Scale == BarScaleType.Daily;
                case RecogniaEventPricePeriod.Weekly:
                    return bars.Scale == BarScaleType.Weekly;
                default:
                    return false;
            }
        }
    }
}
