/*
 * Sets up a KST indicator in its own pane together with a 10-bar SMA of it, and edits its settings
 * through a custom control. GenerateDescriptors pairs the main descriptor with an SMAHelper
 * descriptor that reads the main descriptor's first indicator. GenerateIndicators builds the
 * KSTSMA series from the chosen source and the KSTSettingsDto at parameter 4. GetSettingsPart
 * builds the settings control and hooks its type combo box, whose handler swaps in one of three
 * static presets. GetTokenCustom turns a saved token back into a settings object, falling back to
 * the defaults.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;
using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class KSTSMAHelper : IndicatorHelper
    {
        /// <summary>
        /// Index 4 is a KSTSettingsDto with the same short-term values as
        /// ShortTermDefaultParameters; labels and types line up by index, and Custom marks that
        /// slot.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Red, 1, LineStyleType.Solid, @"Close", new KSTSettingsDto(){KSTParameters = new KSTFormulaParameters(){Period1ROC = 10, 
            Period1MA = 10, Period2ROC = 15, Period2MA = 10, Period3ROC = 20, Period3MA = 10, Period4ROC = 30, Period4MA = 15, }, KSTType = KSTType.ShortTerm}};

        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Source", "Parameters" };

        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, 
            ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Custom };

        private LineSeriesStyle _lss;
        private ChartPane _target;
        
        /// <summary>
        /// Maps each KST type to its display name; it is bound as the combo box ItemsSource, so
        /// selected items arrive as KeyValuePair entries.
        /// </summary>
        private static readonly Dictionary<KSTType, string> _kstTypeDictionary;
        /// <summary>
        /// Most recent control built by GetSettingsPart; the selection handler writes new settings
        /// into it.
        /// </summary>
        private KSTSettings _kstSettingsControl;
        private BarDataScale _barDataScale;

        /// <summary>
        /// Preset periods for each KST type, chosen by the combo box handler; ROC and MA periods
        /// come in four pairs.
        /// </summary>
        private static readonly KSTFormulaParameters ShortTermDefaultParameters 
            = new KSTFormulaParameters() { Period1ROC = 10, Period1MA = 10, Period2ROC = 15, Period2MA = 10, Period3ROC = 20, Period3MA = 10, Period4ROC = 30, Period4MA = 15 };

        private static readonly KSTFormulaParameters IntermediateTermDefaultParameters
            = new KSTFormulaParameters() { Period1ROC = 10, Period1MA = 10, Period2ROC = 13, Period2MA = 13, Period3ROC = 15, Period3MA = 15, Period4ROC = 20, Period4MA = 20 };

        private static readonly KSTFormulaParameters LongTermDefaultParameters
            = new KSTFormulaParameters() { Period1ROC = 9, Period1MA = 6, Period2ROC = 12, Period2MA = 6, Period3ROC = 18, Period3MA = 6, Period4ROC = 24, Period4MA = 9 };

        static KSTSMAHelper()
        {
            _kstTypeDictionary = new Dictionary<KSTType, string>();
            _kstTypeDictionary.Add(KSTType.ShortTerm, "Short-Term");
            _kstTypeDictionary.Add(KSTType.IntermediateTerm, "Intermediate-Term");
            _kstTypeDictionary.Add(KSTType.LongTerm, "Long-Term");
        }
     
        public override string FriendlyName
        {
            get { return "KST Simple Moving Average - KST SMA"; }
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
        /// When non-empty, replaces the pane name that PlotIndicator would build from the source
        /// description.
        /// </summary>
        public string TargetPaneMoniker { get; set; }

        /// <summary>
        /// Returns two descriptors: this one, then an SMA descriptor whose source is
        /// IndicatorReference(mainIndicator, 0), the KST series, drawn grey, 1 wide and solid with
        /// period 10. The SMA helper gets this chart first, and MakeColorUnique runs once both
        /// descriptors are in the list.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var retlist = new List<IndicatorDescriptor>();
            var mainIndicator = new IndicatorDescriptor(this, parameters);
            retlist.Add(mainIndicator);
            var maHelper = new SMAHelper();
            maHelper.Chart = this.Chart;
            var kstsmadesc = new IndicatorDescriptor(maHelper, new object[]{ Tellevex.Components.ColorComboBox.Grey,
                1, LineStyleType.Solid, new IndicatorReference(mainIndicator,0), 10 });
            retlist.Add(kstsmadesc);
            this.MakeColorUnique(retlist, false);
            
            return retlist;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var source = FindTargetSeries(descriptor.Parameters[3]);
            _barDataScale = source.DataScale;
            // Parameter 4 must be a KSTSettingsDto, as ParamDefaults and GetTokenCustom supply;
            // the series is built from its KSTParameters.
            var settingsDto = descriptor.Parameters[4] as KSTSettingsDto;
            var kstParameters = settingsDto.KSTParameters;
            var kstsma = KSTSMA.Series(source, kstParameters);
            descriptor.Indicators.Add(kstsma);
        }

        /// <summary>
        /// Plots KSTSMA.
        /// </summary>
        /// <param name="indDesc">IndicatorDescriptor containing all settings of indicator.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var indicator = indDesc.Indicators[0] as KSTSMA;
            // A source described as Close gives a pane named KSTSMAClose.
            var pane_name = @"KSTSMA" + indicator.Source.Description;
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
            {
                pane_name = TargetPaneMoniker;
            }

            _target = CreateTargetPane(pane_name);
            if (_target == null)
            {
                return;
            }

            // Draws the line only when the first valid bar falls within the date count; otherwise
            // the pane gets a null style with false and shows a message asking for another
            // timeframe.
            if (indicator.FirstValidBar <= indicator.Date.Count)
            {
                _lss = new LineSeriesStyle(indicator, this.Chart, _target);
                _lss.Color = (Color)indDesc.Parameters[0];
                _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
                _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

                _target.PlotIndicator(_lss, indDesc);

                // Hides any message left over from an earlier plot that lacked enough bars.
                _target.ShowHideMessage(false, string.Empty);
            }
            else
            {
                _target.PlotIndicator(null, indDesc, false);
                _target.ShowHideMessage(true, @"Unable to calculate based on the current timeframe, please select a different timeframe.");
            }
        }

        /// <summary>
        /// Returns early unless a line was plotted; both fields are cleared after removal, so
        /// repeated calls do nothing.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss == null || _target == null)
            {
                return;
            }

            _target.RemovePlot(_lss);
            _lss = null;
            _target = null;
        }

        /// <summary>
        /// Returns null unless the parameter is a KSTSettingsDto; each call builds a new control,
        /// binds the type names and hooks the handler before loading the settings and descriptor.
        /// </summary>
        public override System.Windows.Controls.UserControl GetSettingsPart(object parameter, IndicatorDescriptor indDesc)
        {
            var settingsDto = parameter as KSTSettingsDto;
            if (settingsDto == null) { return null; }
            _kstSettingsControl = new KSTSettings();
            _kstSettingsControl.ComboBoxKstType.ItemsSource = _kstTypeDictionary;
            _kstSettingsControl.ComboBoxKstType.SelectionChanged += KSTType_SelectionChanged;
            _kstSettingsControl.Settings = settingsDto;
            _kstSettingsControl.IndicatorDescriptor = indDesc;

            return _kstSettingsControl;
        }

        /// <summary>
        /// Ignores changes that do not add exactly one item; otherwise builds a new settings object
        /// with the matching type and preset, puts it in the control and raises its change event.
        /// </summary>
        private void KSTType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var settingsDto = new KSTSettingsDto();
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            var kstType = ((KeyValuePair<KSTType, string>)e.AddedItems[0]).Key;
            switch (kstType)
            {
                case KSTType.ShortTerm:
                    settingsDto.KSTType = KSTType.ShortTerm;
                    settingsDto.KSTParameters = KSTSMAHelper.ShortTermDefaultParameters;
                    break;
                case KSTType.IntermediateTerm:
                    settingsDto.KSTType = KSTType.IntermediateTerm;
                    settingsDto.KSTParameters = KSTSMAHelper.IntermediateTermDefaultParameters;
                    break;
                case KSTType.LongTerm:
                    settingsDto.KSTType = KSTType.LongTerm;
                    settingsDto.KSTParameters = KSTSMAHelper.LongTermDefaultParameters;
                    break;
                default:
                    break;
            }

            this._kstSettingsControl.Settings = settingsDto;
            this._kstSettingsControl.RaiseSettingsChangedEvent();
        }

        /// <summary>
        /// A token containing KSTSettings that parses is returned as a settings object; a null
        /// token, another token or a failed parse falls back to the default at the same index.
        /// </summary>
        public override object GetTokenCustom(int idx)
        {
            var customToken = _tokens[idx];
            if (customToken != null && customToken.Contains("KSTSettings") == true)
            {
                var kstSettingsDto = KSTSettingsDto.FromString(customToken);
                if (kstSettingsDto != null)
                {
                    return kstSettingsDto;
                }
            }

            return this.ParamDefaults[idx];
        }
    }
}
