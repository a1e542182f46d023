/*
 * A glyph element whose static constructor lets a style keyed to PivotUpArrow supply its default
 * look.
 */
using System.Windows;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PivotUpArrow : GlyphElement
    {
        static PivotUpArrow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotUpArrow),
                 new FrameworkPropertyMetadata(typeof(PivotUpArrow)));
        }
    }
}
