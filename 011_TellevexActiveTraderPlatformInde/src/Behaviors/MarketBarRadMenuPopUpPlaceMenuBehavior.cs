/*
 * Positions a Popup each time it opens. The Opened handler copies PlacementMode into the popup's
 * Placement and sets its HorizontalOffset and VerticalOffset to the behavior's offset plus the
 * matching tweaking value. Because the values are applied only on Opened, a change made while the
 * popup is open takes effect at the next opening. The handler is added in OnAttached and removed
 * in OnDetaching.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;
    using System.ComponentModel;
    public class MarketBarRadMenuPopUpPlaceMenuBehavior : Behavior<Popup>
    {
       public MarketBarRadMenuPopUpPlaceMenuBehavior()
        {
        }

        public enum PlacementOptions
        {
            None = 0,
            UseMenuCount,
            UseAbsoluteMeasure
        }

        /// <summary>
        /// PlacementMode is stored in this property, which is registered under the name Command;
        /// its default, PlacementMode.Top, places the popup above its target.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(PlacementMode), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(PlacementMode.Top));

        /// <summary>
        /// Both offsets default to 0, so with no settings the popup opens where its placement mode
        /// puts it, shifted only by any tweaking value.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        /// <summary>
        /// Tweaking values are added to the matching offset when the popup opens, and they also
        /// default to 0.
        /// </summary>
        public static readonly DependencyProperty VerticalTweakingProperty = DependencyProperty.Register("VerticalTweaking", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty HorizontalTweakingProperty = DependencyProperty.Register("HorizontalTweaking", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty HorizontalFactorProperty = DependencyProperty.Register("HorizontalFactor", typeof(double),typeof(MarketBarRadMenuPopUpPlaceMenuBehavior),new PropertyMetadata(0D));

        public static readonly DependencyProperty VerticalFactorProperty = DependencyProperty.Register("VerticalFactor", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty PlacementOptionProperty = DependencyProperty.Register("PlacementOption", typeof(PlacementOptions), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(PlacementOptions.None));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0D));

        public static readonly DependencyProperty ItemCountProperty = DependencyProperty.Register("ItemCount", typeof(int), typeof(MarketBarRadMenuPopUpPlaceMenuBehavior), new PropertyMetadata(0));

        [Category("My property category")]
        [Description("My property description")]
        public PlacementMode PlacementMode
        {
            get
            {
                return (PlacementMode)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public double HorizontalOffset
        {
            get
            {
                return (double)GetValue(HorizontalOffsetProperty);
            }
            set
            {
                SetValue(HorizontalOffsetProperty, value);
            }
        }

        [Category("My property category")]
        [Description("My property description")]
        public double VerticalOffset
        {
            get
            {
                return (double)GetValue(VerticalOffsetProperty);
            }
            set
            {
                SetValue(VerticalOffsetProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public double VerticalTweaking
        {
            get
            {
                return (double)GetValue(VerticalTweakingProperty);
            }
            set
            {
                SetValue(VerticalTweakingProperty, value);
            }
        }

        [Category("My property category")]
        [Description("My property description")]
        public double HorizontalTweaking
        {
            get
            {
                return (double)GetValue(HorizontalTweakingProperty);
            }
            set
            {
                SetValue(HorizontalTweakingProperty, value);
            }
        }

        [Category("My property category")]
        [Description("My property description")]
        public double HorizontalFactor
        {
            get
            {
                return (double)GetValue(HorizontalFactorProperty);
            }
            set
            {
                SetValue(HorizontalFactorProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public double VerticalFactor
        {
            get
            {
                return (double)GetValue(VerticalFactorProperty);
            }
            set
            {
                SetValue(VerticalFactorProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public PlacementOptions PlacementOption
        {
            get
            {
                return (PlacementOptions)GetValue(PlacementOptionProperty);
            }
            set
            {
                SetValue(PlacementOptionProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        [Description("My property description")]
        [Category("My property category")]
        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        [Category("My property category")]
        [Description("My property description")]
        public int ItemCount
        {
            get
            {
                return (int)GetValue(ItemCountProperty);
            }
            set
            {
                SetValue(ItemCountProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Opened += this.AssociatedObject_Opened;
        }

        /// <summary>
        /// Example: HorizontalOffset 10 with HorizontalTweaking -2 gives the popup a
        /// HorizontalOffset of 8; VerticalOffset 5 with VerticalTweaking 0 gives 5.
        /// </summary>
        protected void AssociatedObject_Opened(object sender, EventArgs e)
        {
            Popup popupElement = sender as Popup;

            if (popupElement != null)
            {
                // Placement is set on the popup that raised the event, read from sender, rather
                // than on AssociatedObject.
                popupElement.Placement = this.PlacementMode;
            }

            // Each opening overwrites the popup's own offsets, so offsets set on the Popup
            // elsewhere are replaced by the behavior's sums.
            popupElement.HorizontalOffset = this.HorizontalOffset + this.HorizontalTweaking;
            popupElement.VerticalOffset = this.VerticalOffset + this.VerticalTweaking;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Opened -= this.AssociatedObject_Opened;
        }
    }
}
