/*
 * Tooltip for a FundamentalItem glyph whose whole appearance comes from the style keyed to this
 * type.
 */
using System.Windows;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public class FundamentalToolTip : GlyphToolTip<FundamentalItem>
    {
        /// <summary>
        /// Both the static metadata override and the instance DefaultStyleKey point style lookup at
        /// FundamentalToolTip.
        /// </summary>
        static FundamentalToolTip() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof (FundamentalToolTip), new FrameworkPropertyMetadata(typeof (FundamentalToolTip)));
        }

        public FundamentalToolTip(FundamentalItem data) : base(data)
        {
            DefaultStyleKey = typeof(FundamentalToolTip);
        }

        protected override void Update(int bar)
        {
        }
    }
}
