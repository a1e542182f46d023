using System.Windows;
using Tellevex.Components;

namespace Tellevex.AdvancedChart.UserControls
{
    /// <summary>
    /// Tax-lot marker of an open long lot.
    /// </summary>
    public class OpenBuyTaxLotElement : GlyphElement
    {
        static OpenBuyTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenBuyTaxLotElement), new FrameworkPropertyMetadata(typeof(OpenBuyTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of an open short lot.
    /// </summary>
    public class OpenSellTaxLotElement : GlyphElement
    {
        static OpenSellTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenSellTaxLotElement), new FrameworkPropertyMetadata(typeof(OpenSellTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of an open short-sale lot (account type 3).
    /// </summary>
    public class OpenShortSaleTaxLotElement : GlyphElement
    {
        static OpenShortSaleTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenShortSaleTaxLotElement), new FrameworkPropertyMetadata(typeof(OpenShortSaleTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of a closed short or short-sale lot with a gain.
    /// </summary>
    public class ClosedBuyGainTaxLotElement : GlyphElement
    {
        static ClosedBuyGainTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosedBuyGainTaxLotElement), new FrameworkPropertyMetadata(typeof(ClosedBuyGainTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of a closed long lot with a gain.
    /// </summary>
    public class ClosedSellGainTaxLotElement : GlyphElement
    {
        static ClosedSellGainTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosedSellGainTaxLotElement), new FrameworkPropertyMetadata(typeof(ClosedSellGainTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of a closed short or short-sale lot with a loss.
    /// </summary>
    public class ClosedBuyLossTaxLotElement : GlyphElement
    {
        static ClosedBuyLossTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosedBuyLossTaxLotElement), new FrameworkPropertyMetadata(typeof(ClosedBuyLossTaxLotElement)));
        }
    }

    /// <summary>
    /// Tax-lot marker of a closed long lot with a loss.
    /// </summary>
    public class ClosedSellLossTaxLotElement : GlyphElement
    {
        static ClosedSellLossTaxLotElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosedSellLossTaxLotElement), new FrameworkPropertyMetadata(typeof(ClosedSellLossTaxLotElement)));
        }
    }

    /// <summary>
    /// Tooltip of an open tax lot; it shows the lot it is bound to, whatever the bar.
    /// </summary>
    public class OpenTaxLotToolTip : Tellevex.WealthLab.Chart.UserControls.GlyphToolTip<Tellevex.Ralrivik.Commons.Services.TLA.TaxLot>
    {
        static OpenTaxLotToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenTaxLotToolTip), new FrameworkPropertyMetadata(typeof(OpenTaxLotToolTip)));
        }

        public OpenTaxLotToolTip()
        {
            DefaultStyleKey = typeof(OpenTaxLotToolTip);
        }

        protected override void Update(int bar)
        {
        }
    }

    /// <summary>
    /// Tooltip of a closed tax lot; it shows the lot it is bound to, whatever the bar.
    /// </summary>
    public class ClosedTaxLotToolTip : Tellevex.WealthLab.Chart.UserControls.GlyphToolTip<Tellevex.Ralrivik.Commons.Services.TLA.TaxLot>
    {
        static ClosedTaxLotToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosedTaxLotToolTip), new FrameworkPropertyMetadata(typeof(ClosedTaxLotToolTip)));
        }

        public ClosedTaxLotToolTip()
        {
            DefaultStyleKey = typeof(ClosedTaxLotToolTip);
        }

        protected override void Update(int bar)
        {
        }
    }
}
