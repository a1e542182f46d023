using System.Windows;

namespace Tellevex.Components
{
    /// <summary>
    /// Chart glyph of a fundamental item, drawn by the chart's FundamentalItemGlyph; like the
    /// SplitElement beside it, its look comes from its theme style.
    /// </summary>
    public class EarningsDownElement : GlyphElement
    {
        static EarningsDownElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EarningsDownElement), new FrameworkPropertyMetadata(typeof(EarningsDownElement)));
        }
    }
}
