/*
 * A tooltip control for PivotPoint data that registers its own default style key. Its constructor
 * replaces the key set by GlyphToolTip, and its Update is empty, so per-bar refreshes change
 * nothing.
 */
using System.Windows;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PivotPointToolTip : GlyphToolTip<PivotPoint>
    {
        static PivotPointToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotPointToolTip),
                    new FrameworkPropertyMetadata(typeof(PivotPointToolTip)));
        }

        public PivotPointToolTip(PivotPoint data)
            : base(data)
        {
            DefaultStyleKey = typeof(PivotPointToolTip);
        }

        protected override void Update(int bar)
        {

        }
    }
}
