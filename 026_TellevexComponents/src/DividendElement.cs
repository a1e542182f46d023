using System.Windows;

namespace Tellevex.Components
{
    /// <summary>
    /// Chart glyph of a fundamental item, drawn by the chart's FundamentalItemGlyph; like the
    /// SplitElement beside it, its look comes from its theme style.
    /// </summary>
    public class DividendElement : GlyphElement
    {
        static DividendElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DividendElement), new FrameworkPropertyMetadata(typeof(DividendElement)));
        }
    }
}
