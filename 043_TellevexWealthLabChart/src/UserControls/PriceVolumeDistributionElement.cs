/*
 * A glyph element that shows its PART_Highlight while the mouse is over the inherited mouse-over
 * detector and hides it when the mouse leaves.
 */
using System.Windows;
using System.Windows.Input;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.UserControls
{
    [TemplatePart(Name = ElementHighlightName, Type = typeof(UIElement))]
    public class PriceVolumeDistributionElement : GlyphElement
    {
        private const string ElementHighlightName = "PART_Highlight";
        private UIElement ElementHighlight;
        
        public PriceVolumeDistributionElement()
        {
            DefaultStyleKey = typeof(PriceVolumeDistributionElement);
        }

        /// <summary>
        /// Handlers are removed before the base re-applies the template, so a second template does
        /// not leave duplicate subscriptions on the old detector.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (ElementMouseOverDetector != null && ElementHighlight != null)
            {
                ElementMouseOverDetector.MouseEnter -= OnMouseEnter;
                ElementMouseOverDetector.MouseLeave -= OnMouseLeave;
            }

            base.OnApplyTemplate();

            ElementHighlight = GetTemplateChild(ElementHighlightName) as UIElement;

            // Handlers are attached only when both the detector and the highlight exist, so
            // OnMouseEnter and OnMouseLeave never run with a null highlight.
            if (ElementMouseOverDetector != null && ElementHighlight != null)
            {
                ElementMouseOverDetector.MouseEnter += OnMouseEnter;
                ElementMouseOverDetector.MouseLeave += OnMouseLeave;
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            ElementHighlight.Visibility = Visibility.Visible;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ElementHighlight.Visibility = Visibility.Collapsed;
        }
    }
}
