/*
 * Prints the chart in the light theme. Bitmap generation switches the theme manager to the light
 * theme when it is not already active, forces a layout pass, captures the base bitmap and then
 * restores the earlier theme. The print page puts that bitmap in a transparent grid sized to the
 * printable area, either filling it or keeping the aspect ratio, and aligned to the top centre.
 */
using System.Windows;
using Tellevex.AdvancedChart.Theming;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Interactivity.Actions;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class PrintChartAction : PrintAction
    {
        public PrintChartAction()
        {
            // Imports are satisfied at construction, and GenerateBitmapSource reads ThemeManager,
            // so composition has to supply it here.
            Tellevex.Ralrivik.Commons.Composition.ServiceManager.SatisfyImports(this);
        }

        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        public IChartThemeManager ThemeManager { get; set; }

        protected override UIElement GeneratePrintPage(FrameworkElement rootElement, bool stretchToFit, Size printArea)
        {
            // An empty print area yields null, and no bitmap is rendered.
            if (!printArea.IsEmpty)
            {
                var bitmapSource = GenerateBitmapSource(rootElement);

                var result = new Grid
                {
                    Width = printArea.Width,
                    Height = printArea.Height,
                    Background = new SolidColorBrush(Colors.Transparent)
                };

                // With stretchToFit the image fills the whole area and may distort; otherwise
                // Uniform keeps its proportions inside the area.
                result.Children.Add(new Image
                {
                    Source = bitmapSource,
                    Stretch = stretchToFit ? Stretch.Fill : Stretch.Uniform,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Center
                });

                return result;
            }

            return null;
        }

        protected override BitmapSource GenerateBitmapSource(FrameworkElement rootElement)
        {
            var currentTheme = ThemeManager.CurrentTheme;
            if (ThemeManager.LightTheme != currentTheme)
            {
                ThemeManager.ApplyTheme(ThemeManager.LightTheme);
                // Layout is forced so the light-theme resources are applied before the capture
                // reads the visual.
                rootElement.UpdateLayout();
            }

            var bitmapSource = base.GenerateBitmapSource(rootElement);

            // The previous theme is restored only if the switch above actually happened; a chart
            // already in the light theme is left untouched.
            if (currentTheme != ThemeManager.CurrentTheme)
            {
                ThemeManager.ApplyTheme(currentTheme);
                rootElement.UpdateLayout();
            }

            return bitmapSource;
        }
    }
}
