using System.Windows;
using System.Windows.Controls;

namespace Tellevex.Components
{
    /// <summary>
    /// Base of the glyphs plotted on a chart pane. The template may name the part that reacts to the mouse.
    /// </summary>
    [TemplatePart(Name = ElementMouseOverDetectorName, Type = typeof(UIElement))]
    public class GlyphElement : Control
    {
        private const string ElementMouseOverDetectorName = "PART_MouseOverDetector";

        protected UIElement ElementMouseOverDetector { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ElementMouseOverDetector = GetTemplateChild(ElementMouseOverDetectorName) as UIElement;
        }

        /// <summary>
        /// Whether the point, relative to this element, hits the glyph's own shape.
        /// </summary>
        public bool IsMouseOver(double x, double y)
        {
            return InputHitTest(new Point(x, y)) != null;
        }
    }
}
