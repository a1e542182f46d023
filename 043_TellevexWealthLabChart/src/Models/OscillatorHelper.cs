namespace Tellevex.WealthLab.Chart.Models {
    using System;
    using System.Windows.Controls;
    using UserControls;
    using SeriesStyles;

    /// <summary>
    /// Base - Oscillator
    /// </summary>
    public abstract class OscillatorHelper : IndicatorHelper {

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        protected ChartPane Target { get; set; }

        /// <summary>
        /// Gets or sets the overbought area.
        /// </summary>
        /// <value>The overbought area.</value>
        protected AreaSeriesStyle OverboughtArea { get; set; }

        /// <summary>
        /// Gets or sets the oversold area.
        /// </summary>
        /// <value>The oversold area.</value>
        protected AreaSeriesStyle OversoldArea { get; set; }

        /// <summary>
        /// Gets or sets the overbought line.
        /// </summary>
        /// <value>The overbought line.</value>
        protected PlottedObject OverboughtLine { get; set; }

        /// <summary>
        /// Gets or sets the oversold line.
        /// </summary>
        /// <value>The oversold line.</value>
        protected PlottedObject OversoldLine { get; set; }

        /// <summary>
        /// Plots the oscillator.
        /// </summary>
        /// <param name="dataSeries">The data series.</param>
        /// <param name="settings">The settings.</param>
        protected void PlotOscillator(DataSeries dataSeries, OscillatorSettingsDto settings) {
            // Target must be set by the subclass before this call, since the areas and lines are
            // placed on it.
            OverboughtLine = new PlottedHorizontalLine(settings.OverboughtLevel, settings.OverboughtColor, 1) {
                ChartHost = Chart
            };

            OversoldLine = new PlottedHorizontalLine(settings.OversoldLevel, settings.OversoldColor, 1) {
                ChartHost = Chart
            };

            // The areas shade where the series is past each level: Up = true marks the region
            // above the overbought level, Up = false the region below the oversold level.
            OverboughtArea = new AreaSeriesStyle(dataSeries, Chart, Target, new AreaSeriesStyleSetting() {
                Color = settings.OverboughtColor,
                Level = settings.OverboughtLevel,
                Opacity = settings.Opacity,
                Up = true
            }, false);
            OversoldArea = new AreaSeriesStyle(dataSeries, Chart, Target, new AreaSeriesStyleSetting() {
                Color = settings.OversoldColor,
                Level = settings.OversoldLevel,
                Opacity = settings.Opacity,
                Up = false
            }, false);

            Target.Plot(OverboughtLine);
            Target.Plot(OversoldLine);
            Target.Plot(OverboughtArea);
            Target.Plot(OversoldArea);
        }

        /// <summary>
        /// Removes the plot.
        /// </summary>
        /// <param name="indDesc">The ind desc.</param>
        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // The base removal runs first; the level lines and areas are then removed only while
            // Target is still set, so subclasses must not clear Target before calling this.
            base.RemovePlot(indDesc);

            if (Target != null) {
                if (OverboughtArea != null) {
                    Target.RemovePlot(OverboughtArea);
                    OverboughtArea = null;
                }

                if (OversoldArea != null) {
                    Target.RemovePlot(OversoldArea);
                    OversoldArea = null;
                }

                if (OverboughtLine != null) {
                    Target.RemovePlot(OverboughtLine);
                    OverboughtLine = null;
                }

                if (OversoldLine != null) {
                    Target.RemovePlot(OversoldLine);
                    OversoldLine = null;
                }
            }
        }

        /// <summary>
        /// Gets the settings part.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="indDesc">The ind desc.</param>
        /// <returns>UserControl.</returns>
        public override UserControl GetSettingsPart(object parameter, IndicatorDescriptor indDesc) {
            // Only the oscillator settings parameter gets a custom editor; any other value yields
            // null.
            if (!(parameter is OscillatorSettingsDto)) {
                return null;
            }

            var dto = parameter as OscillatorSettingsDto;
            return new OscillatorSettings(Chart) {
                Settings = dto,
                IndicatorDescriptor = indDesc
            };
        }

        /// <summary>
        /// Gets the token custom.
        /// </summary>
        /// <param name="idx">The idx.</param>
        /// <returns>System.Object.</returns>
        public override object GetTokenCustom(int idx) {
            // Saved tokens that look like oscillator settings are parsed back; anything unparsable
            // or different falls back to the default at the same index.
            var token = _tokens[idx];

            if (token != null && token.Contains("OscillatorSettings")) {
                return OscillatorSettingsDto.FromString(token) ?? ParamDefaults[idx];
            }

            return ParamDefaults[idx];
        }
    }
}
