/*
 * A settings panel for a KST indicator: eight numeric spinners hold rate-of-change and
 * moving-average periods in four pairs, and a combo box holds the KST type. The Settings property
 * reads the controls into a KSTSettingsDto and writes a DTO back into them. Spinner handlers are
 * attached on Loaded and detached on Unloaded. A user edit raises SettingsChanged, but edits made
 * by the Settings setter are muted through a flag. On load, an IndicatorDescriptor assigned
 * beforehand decides, per parameter path, which controls are enabled.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;

    using global::Tellevex.WealthLab.Chart.IndicatorHelpers;
    using global::Tellevex.WealthLab.Chart.Models;
    using global::Tellevex.WealthLab.Indicators;

    using System.Linq;

    public partial class KSTSettings : UserControl, ICustomSettingsPart
    {
        /// <summary>
        /// True only while the Settings setter writes the spinners, so PeriodSettings_Changed can
        /// tell those writes apart from user edits.
        /// </summary>
        private bool _valueChangedByAssignSettingsProperty;

        public KSTSettings()
        {
            InitializeComponent();
            // Handlers are attached on Loaded, not here, so that Unloaded can take them off again;
            // a control that is loaded again gets them back.
            Loaded += KSTSettingsLoaded;
            Unloaded += KSTSettingsUnloaded;
        }

        public IndicatorDescriptor IndicatorDescriptor { get; set; }

        private void KSTSettingsLoaded(object sender, RoutedEventArgs e)
        {
            NumericUpDownROC1.ValueChanged += PeriodSettings_Changed;
            NumericUpDownSMA1.ValueChanged += PeriodSettings_Changed;
            NumericUpDownROC2.ValueChanged += PeriodSettings_Changed;
            NumericUpDownSMA2.ValueChanged += PeriodSettings_Changed;
            NumericUpDownROC3.ValueChanged += PeriodSettings_Changed;
            NumericUpDownSMA3.ValueChanged += PeriodSettings_Changed;
            NumericUpDownROC4.ValueChanged += PeriodSettings_Changed;
            NumericUpDownSMA4.ValueChanged += PeriodSettings_Changed;

            // With no descriptor the controls keep whatever enabled state they already have.
            if (IndicatorDescriptor != null)
            {
                // Each string is a parameter path asked of the descriptor; a disabled control
                // still shows its value and still feeds the Settings getter.
                ComboBoxKstType.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTType");
                NumericUpDownROC1.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period1ROC");
                NumericUpDownSMA1.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period1MA");
                NumericUpDownROC2.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period2ROC");
                NumericUpDownSMA2.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period2MA");
                NumericUpDownROC3.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period3ROC");
                NumericUpDownSMA3.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period3MA");
                NumericUpDownROC4.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period4ROC");
                NumericUpDownSMA4.IsEnabled = this.IndicatorDescriptor.IsParameterEnabled("Parameters.KSTParameters.Period4MA");
            }
        }

        private void KSTSettingsUnloaded(object sender, RoutedEventArgs e)
        {
            NumericUpDownROC1.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownSMA1.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownROC2.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownSMA2.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownROC3.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownSMA3.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownROC4.ValueChanged -= PeriodSettings_Changed;
            NumericUpDownSMA4.ValueChanged -= PeriodSettings_Changed;
        }

        /// <summary>
        /// Shared by all eight spinners, so any period change gives one SettingsChanged unless the
        /// Settings setter caused it.
        /// </summary>
        private void PeriodSettings_Changed(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            if (!_valueChangedByAssignSettingsProperty)
            {
                RaiseSettingsChangedEvent();
            }
        }

        public void RaiseSettingsChangedEvent()
        {
            // Copying the delegate to a local first means a subscriber removed after the null
            // check cannot leave a null to invoke.
            RoutedEventHandler handler = SettingsChanged;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        public event RoutedEventHandler SettingsChanged;

        public object Settings
        {
            get
            {
                // Selecting the first item when nothing is selected keeps the cast of SelectedItem
                // below from meeting null; reading Settings can therefore change the visible
                // selection.
                if (ComboBoxKstType.SelectedItem == null)
                {
                    ComboBoxKstType.SelectedIndex = 0;
                }

                // An empty spinner (null Value) falls back to period 1, and the cast to int
                // truncates, so 9.7 becomes 9.
                return new KSTSettingsDto
                {
                    KSTParameters = new KSTFormulaParameters
                    {
                        Period1ROC = (int)(NumericUpDownROC1.Value ?? 1),
                        Period1MA = (int)(NumericUpDownSMA1.Value ?? 1),
                        Period2ROC = (int)(NumericUpDownROC2.Value ?? 1),
                        Period2MA = (int)(NumericUpDownSMA2.Value ?? 1),
                        Period3ROC = (int)(NumericUpDownROC3.Value ?? 1),
                        Period3MA = (int)(NumericUpDownSMA3.Value ?? 1),
                        Period4ROC = (int)(NumericUpDownROC4.Value ?? 1),
                        Period4MA = (int)(NumericUpDownSMA4.Value ?? 1),
                    },
                    KSTType = ((KeyValuePair<KSTType, string>)ComboBoxKstType.SelectedItem).Key,
                };
            }

            // Any value that is not a KSTSettingsDto, null included, returns at once and leaves
            // every control as it was.
            set
            {
                var data = value as KSTSettingsDto;

                if (data == null)
                {
                    return;
                }

                var para = data.KSTParameters;
                // A DTO without parameters leaves the spinners untouched, but its KST type is
                // still applied below.
                if (data.KSTParameters != null)
                {
                    // The flag is raised around the eight writes so the ValueChanged events they
                    // fire do not come back as SettingsChanged.
                    this._valueChangedByAssignSettingsProperty = true;
                    NumericUpDownROC1.Value = para.Period1ROC;
                    NumericUpDownSMA1.Value = para.Period1MA;
                    NumericUpDownROC2.Value = para.Period2ROC;
                    NumericUpDownSMA2.Value = para.Period2MA;
                    NumericUpDownROC3.Value = para.Period3ROC;
                    NumericUpDownSMA3.Value = para.Period3MA;
                    NumericUpDownROC4.Value = para.Period4ROC;
                    NumericUpDownSMA4.Value = para.Period4MA;
                    this._valueChangedByAssignSettingsProperty = false;
                }

                // The combo's items are the key-value pairs of a Dictionary<KSTType, string>, so
                // the pair whose key matches the DTO is selected; the getter reads that Key back.
                ComboBoxKstType.SelectedItem = (ComboBoxKstType.ItemsSource as Dictionary<KSTType, string>)
                    .SingleOrDefault(keyValue => keyValue.Key == data.KSTType);
            }
        }
    }
}
