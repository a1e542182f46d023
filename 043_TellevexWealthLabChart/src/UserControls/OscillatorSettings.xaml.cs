/*
 * Edits an oscillator's overbought and oversold colors and levels plus an opacity value, and
 * converts them to and from an OscillatorSettingsDto. Change handlers for all five controls are
 * attached when the control loads and detached when it unloads. Each handler just raises
 * SettingsChanged, so listeners hear about edits only while the control is in the visual tree. The
 * Settings property is the single path for reading current values out and pushing saved values
 * back in.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Telerik.Windows.Controls;

namespace Tellevex.WealthLab.Chart.UserControls {
   public partial class OscillatorSettings : ICustomSettingsPart {
      private Chart _chart;

      public OscillatorSettings(Chart chart) {
         _chart = chart;
         InitializeComponent();
         Loaded += OscillatorSettingsLoaded;
         Unloaded += OscillatorSettingsUnloaded;
      }

      /// <summary>
      /// Read only by the Loaded handler, so it must be assigned before the control loads for the
      /// enabled states to apply; when it is null, every control keeps the enabled state from its
      /// markup.
      /// </summary>
      public IndicatorDescriptor IndicatorDescriptor { get; set; }

      private void OscillatorSettingsLoaded(object sender, RoutedEventArgs e) {
         ColorComboxOverbought.SelectionChanged += ColorComboxOverbought_SelectionChanged;
         ColorComboxOversold.SelectionChanged += ColorComboxOversold_SelectionChanged;
         SliderOpacity.ValueChanged += SliderOpacity_ValueChanged;
         NumericUpDownOverboughtLevel.ValueChanged += NumericUpDownOverboughtLevel_ValueChanged;
         NumericUpDownOversoldLevel.ValueChanged += NumericUpDownOversoldLevel_ValueChanged;

         if(IndicatorDescriptor != null) {
            // Each control is enabled or disabled by the descriptor's flag for its named
            // parameter, so an indicator can lock individual oscillator options while leaving the
            // others editable.
            ColorComboxOverbought.IsEnabled = IndicatorDescriptor.IsParameterEnabled("Oscillator.OverboughtColor");
            ColorComboxOversold.IsEnabled = IndicatorDescriptor.IsParameterEnabled("Oscillator.OversoldColor");
            SliderOpacity.IsEnabled = IndicatorDescriptor.IsParameterEnabled("Oscillator.Opacity");
            NumericUpDownOverboughtLevel.IsEnabled = IndicatorDescriptor.IsParameterEnabled("Oscillator.OverboughtLevel");
            NumericUpDownOversoldLevel.IsEnabled = IndicatorDescriptor.IsParameterEnabled("Oscillator.OversoldLevel");
         }
      }

      private void SliderOpacity_ValueChanged(object sender, RoutedEventArgs e) {
         RaiseSettingsChangedEvent();
      }

      /// <summary>
      /// Detaching mirrors the Loaded subscriptions one for one, so a later reload attaches each
      /// handler once instead of stacking a second copy that would raise SettingsChanged twice per
      /// edit.
      /// </summary>
      private void OscillatorSettingsUnloaded(object sender, RoutedEventArgs e) {
         ColorComboxOverbought.SelectionChanged -= ColorComboxOverbought_SelectionChanged;
         ColorComboxOversold.SelectionChanged -= ColorComboxOversold_SelectionChanged;
         SliderOpacity.ValueChanged -= SliderOpacity_ValueChanged;
         NumericUpDownOverboughtLevel.ValueChanged -= NumericUpDownOverboughtLevel_ValueChanged;
         NumericUpDownOversoldLevel.ValueChanged -= NumericUpDownOversoldLevel_ValueChanged;
      }

      private void NumericUpDownOverboughtLevel_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e) {
         RaiseSettingsChangedEvent();
      }

      private void NumericUpDownOversoldLevel_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e) {
         RaiseSettingsChangedEvent();
      }

      private void ColorComboxOversold_SelectionChanged(object sender, SelectionChangedEventArgs e) {         
         RaiseSettingsChangedEvent();
      }

      private void ColorComboxOverbought_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         RaiseSettingsChangedEvent();
      }

      /// <summary>
      /// Sends an empty RoutedEventArgs with this control as sender; nothing happens when no one
      /// has subscribed.
      /// </summary>
      private void RaiseSettingsChangedEvent() {
         if(SettingsChanged != null) {
            SettingsChanged(this, new RoutedEventArgs());
         }
      }

      public event RoutedEventHandler SettingsChanged;

      /// <summary>
      /// Gets/Sets the settings dto .
      /// </summary>
      /// <value>The settings object which can be serialized.</value>
      public object Settings {
         // A cleared numeric box has no value and is stored as 0, so the cast from double? always
         // succeeds; the colors and opacity are copied as they stand.
         get {
            var result = new OscillatorSettingsDto {
               OverboughtColor = ColorComboxOverbought.SelectedColor,
               OversoldColor = ColorComboxOversold.SelectedColor,
               OverboughtLevel = (double)(NumericUpDownOverboughtLevel.Value.HasValue ? NumericUpDownOverboughtLevel.Value : 0),
               OversoldLevel = (double)(NumericUpDownOversoldLevel.Value.HasValue ? NumericUpDownOversoldLevel.Value : 0),
               Opacity = SliderOpacity.Value

            };
            return result;
         }
         // Anything that is not an OscillatorSettingsDto, null included, is ignored and the
         // controls keep their values. While the control is loaded these assignments can trigger
         // the change handlers, raising SettingsChanged once per control whose value actually
         // changes.
         set {
            var setting = value as OscillatorSettingsDto;
            if(setting != null) {
               ColorComboxOverbought.SelectedColor = setting.OverboughtColor;
               ColorComboxOversold.SelectedColor = setting.OversoldColor;
               NumericUpDownOverboughtLevel.Value = setting.OverboughtLevel;
               NumericUpDownOversoldLevel.Value = setting.OversoldLevel;
               SliderOpacity.Value = setting.Opacity;
            }
         }
      }
   }
}
