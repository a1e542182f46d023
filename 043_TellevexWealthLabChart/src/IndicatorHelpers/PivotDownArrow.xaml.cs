/*
 * A glyph element for a downward pivot arrow, whose look comes from a default style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PivotDownArrow : GlyphElement
    {
        static PivotDownArrow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotDownArrow), new FrameworkPropertyMetadata(typeof(PivotDownArrow)));
        }
    }
}
