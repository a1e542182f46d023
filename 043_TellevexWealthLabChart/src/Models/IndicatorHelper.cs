/*
 * Serves as the base that every indicator helper extends. Subclasses supply parameter metadata
 * together with GenerateIndicators and PlotIndicator. The base adds pane lookup and creation,
 * resolution of a source parameter into a series, a persistence string, and sorting by GroupName.
 * Its color logic gives new descriptors palette colors not yet used by descriptors of the same
 * helper type on the chart. RemoveSyntheticBars trims or clears the chart's synthetic bars.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Collections.Generic;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class IndicatorHelper : HelperBase, IComparable
    {
        public const String ParameterName_Period = "Period";
        public const String ParameterName_Period1 = "Period 1";
        public const String ParameterName_Period2 = "Period 2";
        public const String ParameterName_Source = "Source";
        public const String ParameterName_Smoothing = "Smoothing";
        public const String ParameterName_SignalLine = "Signal Line";
        public const String ParameterName_CalculationType = "Calculation Type";
        public const String ParameterName_OverboughtLevel = "Oscillator.OverboughtLevel";
        public const String ParameterName_OversoldLevel = "Oscillator.OversoldLevel";
        public const String ParameterName_OverboughtColor = "Oscillator.OverboughtColor";
        public const String ParameterName_OversoldColor = "Oscillator.OversoldColor";
        public const String ParameterName_OscillatorOpacity = "Oscillator.Opacity";
        public const String ParameterName_KSTType = "Parameters.KSTType";
        public const String ParameterName_KSTPeriod1ROC = "Parameters.KSTParameters.Period1ROC";
        public const String ParameterName_KSTPeriod1MA = "Parameters.KSTParameters.Period1MA";
        public const String ParameterName_KSTPeriod2ROC = "Parameters.KSTParameters.Period2ROC";
        public const String ParameterName_KSTPeriod2MA = "Parameters.KSTParameters.Period2MA";
        public const String ParameterName_KSTPeriod3ROC = "Parameters.KSTParameters.Period3ROC";
        public const String ParameterName_KSTPeriod3MA = "Parameters.KSTParameters.Period3MA";
        public const String ParameterName_KSTPeriod4ROC = "Parameters.KSTParameters.Period4ROC";
        public const String ParameterName_KSTPeriod4MA = "Parameters.KSTParameters.Period4MA";

        #region Abstract Members

        public abstract void GenerateIndicators(IndicatorDescriptor descriptor);

        public abstract void PlotIndicator(IndicatorDescriptor indDesc);

        #endregion

        #region Virtual Members
        /// <summary>
        /// You should override this property if multiple instances of the IndicatorHelper can be plotted in the same pane
        /// </summary>
        public virtual String GroupName
        {
            // This value is also the sort key in CompareTo and the ToString text, so overriding it
            // changes both ordering and display.
            get { return FriendlyName; }
        }

        public virtual bool DualStyle
        {
            get { return false; }
        }

        public virtual bool MultipleStyle
        {
            get { return false; }
        }

        public virtual String DualAbbreviation
        {
            get { return string.Empty; }
        }

        public virtual String DualFirstName
        {
            get { return "Upper"; }
        }

        public virtual String DualSecondName
        {
            get { return "Lower"; }
        }

        protected internal virtual bool IsHidden
        {
            get { return false; }
        }

        public virtual int HelperVersion
        {
            get { return 1; }
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Any object that is not a helper compares as equal (0). Helpers order by GroupName
            // string comparison.
            if (obj is IndicatorHelper)
            {
                IndicatorHelper h = obj as IndicatorHelper;
                return GroupName.CompareTo(h.GroupName);
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Builds one descriptor from the parameters, then lets MakeColorUnique swap any color
        /// already used by same-type descriptors on the chart.
        /// </summary>
        public virtual List<IndicatorDescriptor> GenerateDescriptors(Object[] parameters)
        {
            List<IndicatorDescriptor> descriptors = new List<IndicatorDescriptor>();
            IndicatorDescriptor descriptor = new IndicatorDescriptor(this, parameters);
            descriptors.Add(descriptor);

            MakeColorUnique(descriptors);

            return descriptors;
        }


        public override string ToString()
        {
            return GroupName;
        }

        /// <summary>
        /// A string must be one of the five price fields, and any other string throws
        /// ArgumentException. An IndicatorReference yields the series at its Index in the
        /// referenced descriptor. Anything else, null included, returns null.
        /// </summary>
        protected internal DataSeries FindTargetSeries(Object parameter)
        {
            Bars bars = Chart.Bars;

            if (parameter is String)
            {
                String source = parameter as String;
                switch (source)
                {
                    case "Open":
                        return bars.Open;
                    case "High":
                        return bars.High;
                    case "Low":
                        return bars.Low;
                    case "Close":
                        return bars.Close;
                    case "Volume":
                        return bars.Volume;
                }
                throw new ArgumentException("Illegal value in FindTargetSeries: " + parameter);
            }

            IndicatorReference indRef = parameter as IndicatorReference;
            if (indRef != null)
                return indRef.Descriptor.Indicators[indRef.Index];

            return null;
        }

        /// <summary>
        /// Checks plotted objects first and returns the first pane drawing the series, either as a
        /// single style or as either side of a dual style. Only if none is found do the fallbacks
        /// apply: price fields and unknown series go to pane 0.
        /// </summary>
        protected internal ChartPane FindTargetPane(DataSeries series)
        {
            foreach (ChartPane pane in Chart.Panes)
                foreach (PlottedObject po in pane.PlottedObjects)
                {
                    if (po is SeriesStyle)
                    {
                        SeriesStyle ss = po as SeriesStyle;
                        if (ss.Series != series)
                            continue;
                        else
                            return pane;
                    }
                    else if (po is DualSeriesStyle)
                    {
                        DualSeriesStyle dss = po as DualSeriesStyle;
                        if (dss.Series1 == series || dss.Series2 == series)
                            return pane;
                    }
                }

            if (series == Chart.Bars.Close
                || series == Chart.Bars.Open
                || series == Chart.Bars.High
                || series == Chart.Bars.Low)

                return Chart.Panes[0];

            else if (series == Chart.Bars.Volume)
            {
                // The volume pane is switched visible before the search. If no pane reports
                // IsVolumePane, null is returned instead of pane 0.
                Chart.IsVolumePaneVisible = true;
                IEnumerable<ChartPane> volumePanes = Chart.Panes.Where(pane => pane.IsVolumePane);
                if (volumePanes.Count() > 0)
                    return volumePanes.FirstOrDefault();

                return null;
            }

            return Chart.Panes[0];
        }

        protected internal ChartPane CreateTargetPane(string monikor)
        {
            // The first pane whose Monikor equals the key is reused, which is how helpers passing
            // the same key end up sharing a pane.
            foreach (ChartPane pane in Chart.Panes)
                if (pane.Monikor == monikor)
                    return pane;

            ChartPane rPane = Chart.CreatePane(28, monikor, -1);

            return rPane;
        }

        public virtual System.Enum GetTokenEnum(int idx)
        {
            return null;
        }

        public virtual object GetTokenCustom(int idx)
        {
            // Out-of-range indices throw, because ParamDefaults is indexed directly.
            return ParamDefaults[idx];
        }

        public virtual void RemoveIndicator(IndicatorDescriptor indDesc)
        {
        }

        public virtual void RemovePlot(IndicatorDescriptor indDesc)
        {
        }

        public virtual void InjectHelpers(IndicatorManager mgr)
        {
        }

        public virtual void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr)
        {
        }

        public virtual IndicatorDescriptor CreateIndicatorDescriptor(Object[] parameters)
        {
            return new IndicatorDescriptor(this, parameters);
        }

        public virtual String Persist(List<Object> parameters, string uniqueID)
        {
            // Copies the list into an array for Tokenize.
            object[] objs = new object[parameters.Count];
            for (int z = 0; z < parameters.Count; z++)
                objs[z] = parameters[z];

            // Fields are joined by backticks as helper type name, tokens, then uniqueID, e.g.
            // "AccumDistHelper`<tokens>`<id>".
            string final = GetType().Name + "`" + Tokenize(objs) + "`" + uniqueID;
            return final;
        }
        
        /// <summary>
        /// Walks every Color parameter and each OscillatorSettingsDto's overbought and oversold
        /// colors. A color already in use is replaced by the next free palette color, and an unused
        /// one is recorded as taken. colorIndex carries across descriptors, so the search resumes
        /// where it stopped. Example: with indices {0,1} used and a default at index 0, the
        /// parameter becomes Colors[2] and 2 is marked used.
        /// </summary>
        public void MakeColorUnique(List<IndicatorDescriptor> descriptors, bool executeForFirst = false)
        {
            List<int> usedColors = GetUsedColors();

            // With nothing in use and executeForFirst false, the first indicator keeps its default
            // color. With the palette exhausted, nothing is changed.
            if ((usedColors.Count <= 0 && !executeForFirst) || !HasUnusedColors(usedColors))
                return;

            int colorIndex = 0;
            descriptors.ForEach(desc =>
            {
                if (desc.Helper != null)
                {
                    ParameterType[] pts = desc.Helper.ParameterTypes;

                    // ParameterTypes is indexed by parameter position, so it must be at least as
                    // long as Parameters.
                    for (int z = 0; z < desc.Parameters.Count; z++)
                    {
                        if (pts[z] == ParameterType.Color)
                        {
                            int desiredColorIndex = GetColorIndex((Color)desc.Parameters[z]);

                            if (usedColors.Contains(desiredColorIndex))
                            {
                                colorIndex = GetNextUnusedColorIndex(usedColors, colorIndex);
                                desc.Parameters[z] = ColorComboBox.Colors[colorIndex];
                            }
                            else
                            {
                                usedColors.Add(desiredColorIndex);
                            }
                        }
                        else if (pts[z] == ParameterType.Custom && desc.Parameters[z] != null && desc.Parameters[z] is OscillatorSettingsDto)
                        {
                            OscillatorSettingsDto osc = desc.Parameters[z] as OscillatorSettingsDto;
                            int desiredColorIndex = GetColorIndex(osc.OverboughtColor);

                            if (usedColors.Contains(desiredColorIndex))
                            {
                                colorIndex = GetNextUnusedColorIndex(usedColors, colorIndex);
                                osc.OverboughtColor = ColorComboBox.Colors[colorIndex];
                            }
                            else
                            {
                                usedColors.Add(desiredColorIndex);
                            }

                            desiredColorIndex = GetColorIndex(osc.OversoldColor);
                            if (usedColors.Contains(desiredColorIndex))
                            {
                                colorIndex = GetNextUnusedColorIndex(usedColors, colorIndex);
                                osc.OversoldColor = ColorComboBox.Colors[colorIndex];
                            }
                            else
                            {
                                usedColors.Add(desiredColorIndex);
                            }
                        }
                    }
                }
            });
        }

        protected List<int> GetUsedColors()
        {
            // A helper not attached to a chart with indicators reports no used colors.
            if (Chart == null || Chart.Indicators == null)
                return new List<int>();

            List<int> usedColors = new List<int>();
            // Matches on exact runtime type, so the DI+ and DI- helpers do not see each other's
            // colors.
            List<IndicatorDescriptor> descriptors = Chart.Indicators.Descriptors.Where(desc => desc.Helper.GetType() == GetType()).ToList();
            descriptors.ForEach(desc =>
            {
                usedColors.AddRange(GetUsedColors(desc));

                // Grouped descriptors come from an overridable hook that returns none by default.
                List<IndicatorDescriptor> groupedInds = GetGroupedIndicators(desc);
                groupedInds.ForEach(groupedDesc => { usedColors.AddRange(GetUsedColors(groupedDesc)); });

                // Descriptors built on top of this one also count, so a derived line does not get
                // its base's color.
                List<IndicatorDescriptor> basedOnInds = Chart.Indicators.Descriptors.Where(indDesc => indDesc.IsBasedOn(desc)).ToList();
                basedOnInds.ForEach(indDesc => { usedColors.AddRange(GetUsedColors(indDesc)); });
            });

            return usedColors.Distinct().ToList();
        }

        protected virtual List<IndicatorDescriptor> GetGroupedIndicators(IndicatorDescriptor desc)
        {
            return new List<IndicatorDescriptor>();
        }

        private static List<int> GetUsedColors(IndicatorDescriptor desc)
        {
            List<int> usedColors = new List<int>();

            // Colors outside the palette give -1 and are skipped.
            if (desc != null && desc.Helper != null)
            {
                ParameterType[] pts = desc.Helper.ParameterTypes;
                for (int z = 0; z < desc.Parameters.Count; z++)
                {
                    if (pts[z] == ParameterType.Color)
                    {
                        int desiredColorIndex = GetColorIndex((Color)desc.Parameters[z]);

                        if (desiredColorIndex != -1)
                            usedColors.Add(desiredColorIndex);
                    }
                    else if (pts[z] == ParameterType.Custom && desc.Parameters[z] != null && desc.Parameters[z] is OscillatorSettingsDto)
                    {
                        OscillatorSettingsDto osc = desc.Parameters[z] as OscillatorSettingsDto;
                        int desiredColorIndex = GetColorIndex(osc.OverboughtColor);

                        if (desiredColorIndex != -1)
                            usedColors.Add(desiredColorIndex);

                        desiredColorIndex = GetColorIndex(osc.OversoldColor);
                        if (desiredColorIndex != -1)
                            usedColors.Add(desiredColorIndex);
                    }
                }
            }

            return usedColors.Distinct().ToList();
        }

        private static int GetColorIndex(Color color)
        {
            // IndexOf compares Color values, returning -1 when the color is not in
            // ColorComboBox.Colors.
            return ColorComboBox.Colors.ToList().IndexOf(color);
        }

        /// <summary>
        /// While free slots remain, it steps forward from index past used entries, wraps modulo the
        /// palette length and reserves the result. Example: used {3,4} and index 3 yield 5, which
        /// is added to usedColors.
        /// </summary>
        private static int GetNextUnusedColorIndex(List<int> usedColors, int index)
        {
            if (HasUnusedColors(usedColors))
            {
                while (usedColors.Contains(index))
                    index++;

                index = index % ColorComboBox.Colors.Length;

                if (!usedColors.Contains(index))
                    usedColors.Add(index);
            }
            else
            {
                // When the palette is full it just advances cyclically, so the last index wraps to
                // 0 and colors repeat.
                index = ++index % ColorComboBox.Colors.Length;
            }

            return index;
        }

        private static bool HasUnusedColors(List<int> usedColors)
        {
            // The palette counts as full once as many distinct indices are used as it has colors.
            if (usedColors.Count >= ColorComboBox.Colors.Length)
                return false;

            return true;
        }

        protected void RemoveSyntheticBars()
        {
            // handle case of extraneous Synth Close bar due to incomplete trading day
            Bars bars = Chart.Bars;
            // Nothing happens when there are no bars or no synthetic bars.
            if (bars != null && bars.SyntheticBars > 0)
            {
                // The calendar date of the bar at CountActual - 1 decides which branch runs.
                DateTime lastDate = bars.Date[bars.CountActual - 1].Date;

                // Intraday, non-international bars whose last actual bar falls today keep the
                // synthetic bars dated up to today. Every other case drops all of them.
                if (bars.IsIntraday && !bars.IsInternational && lastDate == DateTime.Today)
                {
                    int cnt = 0;

                    // Walks back from the final bar, counting trailing bars dated after today.
                    // Example: SyntheticBars 2, with the last two dated tomorrow and the one
                    // before today, gives cnt 2, and SyntheticBars becomes 0.
                    while (cnt <= bars.SyntheticBars && bars.Date[bars.Count - 1 - cnt].Date > DateTime.Today)
                        cnt++;

                    if (cnt > 0)
                        bars.SyntheticBars -= cnt;
                }
                else
                {
                    bars.SyntheticBars = 0;
                }
            }
        }
    }
}
