/*
 * Tooltip for a PriceVolumeDistribution glyph whose appearance comes entirely from the style keyed
 * to this type. The static metadata override and the instance DefaultStyleKey both direct style
 * lookup there, and the distribution is passed on to the generic base.
 */
using System.Windows;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public class PriceVolumeDistributionTooltip : GlyphToolTip<PriceVolumeDistribution>
    {
        static PriceVolumeDistributionTooltip() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PriceVolumeDistributionTooltip), 
                new FrameworkPropertyMetadata(typeof (PriceVolumeDistributionTooltip)));
        }

        
        public PriceVolumeDistributionTooltip(PriceVolumeDistribution distribution) : base(distribution)
        {
            DefaultStyleKey = typeof(PriceVolumeDistributionTooltip);
        }

        protected override void Update(int bar)
        {
        }
    }
}
