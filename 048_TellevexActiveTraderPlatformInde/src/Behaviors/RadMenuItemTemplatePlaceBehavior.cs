/*
 * Offsets a RadMenuItem's content by rewriting its Padding each time the item raises Loaded, using
 * values supplied through dependency properties. With PlacementOption set to UseMenuCount, the
 * padding is rebuilt from the padding recorded at the first Loaded and shifted according to
 * ItemCount, ItemHeight and the two tweak values. Any other option sets Top and Left directly to
 * the tweak values and keeps the current Bottom and Right. The Loaded handler is hooked in
 * OnAttached and removed in OnDetaching, and the first padding is the only state kept between
 * loads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class RadMenuItemTemplatePlaceBehavior : Behavior<RadMenuItem>
    {
        public static readonly DependencyProperty VerticalTweakingProperty
           = DependencyProperty.Register("VerticalTweaking", typeof(Double), typeof(RadMenuItemTemplatePlaceBehavior),
                                           new PropertyMetadata((Double)0));

        public static readonly DependencyProperty HorizontalTweakingProperty
            = DependencyProperty.Register("HorizontalTweaking", typeof(Double), typeof(RadMenuItemTemplatePlaceBehavior),
                                            new PropertyMetadata((Double)0));

        /// <summary>
        /// Only UseMenuCount gets its own branch in the Loaded handler; None and UseAbsoluteMeasure
        /// both take the same else path.
        /// </summary>
        public static readonly DependencyProperty PlacementOptionProperty
            = DependencyProperty.Register("PlacementOption", typeof(PlacementOptions), typeof(RadMenuItemTemplatePlaceBehavior),
                                            new PropertyMetadata(PlacementOptions.None));

        /// <summary>
        /// Used only when ItemCount is exactly 1 under UseMenuCount, where it is added to the
        /// bottom padding.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(Double), 
            typeof(RadMenuItemTemplatePlaceBehavior),new PropertyMetadata((Double)0));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(Double),
           typeof(RadMenuItemTemplatePlaceBehavior), new PropertyMetadata((Double)0));

        public static readonly DependencyProperty ItemCountProperty
            = DependencyProperty.Register("ItemCount", typeof(int), typeof(RadMenuItemTemplatePlaceBehavior), new PropertyMetadata(0));

        /// <summary>
        /// Read only when ItemCount is above 1, and that branch then overwrites the product it was
        /// used in.
        /// </summary>
        public static readonly DependencyProperty ParentMenuItemCountProperty
            = DependencyProperty.Register("ParentMenuItemCount", typeof(int), typeof(RadMenuItemTemplatePlaceBehavior), new PropertyMetadata(0));

        [Description("My property description"), Category("My property category")]
        public Double VerticalTweaking
        {
            get { return (Double)GetValue(VerticalTweakingProperty); }
            set { SetValue(VerticalTweakingProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public Double HorizontalTweaking
        {
            get { return (Double)GetValue(HorizontalTweakingProperty); }
            set { SetValue(HorizontalTweakingProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public PlacementOptions PlacementOption
        {
            get { return (PlacementOptions)GetValue(PlacementOptionProperty); }
            set { SetValue(PlacementOptionProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public Double ItemHeight
        {
            get { return (Double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public Double ItemWidth
        {
            get { return (Double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public int ParentMenuItemCount
        {
            get { return (int)GetValue(ParentMenuItemCountProperty); }
            set { SetValue(ParentMenuItemCountProperty, value); }
        }

        /// <summary>
        /// Null until the first Loaded. After that it holds the padding from the markup or style,
        /// which UseMenuCount always starts from.
        /// </summary>
        private Thickness? _basePadding;

        public RadMenuItemTemplatePlaceBehavior()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        /// <summary>
        /// Runs once per Loaded; padding values written here overwrite the item's existing padding
        /// rather than adding on a second load, and += adds to the padding seen at the first load.
        /// </summary>
        protected void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured only once, so a later Loaded starts from the same base instead of stacking
            // the offsets written by an earlier load.
            if (_basePadding == null)
                _basePadding = AssociatedObject.Padding;
            if (PlacementOption == PlacementOptions.UseMenuCount)
            {
                var thickness = new Thickness();
                thickness.Top = _basePadding.Value.Top;
                thickness.Bottom = _basePadding.Value.Bottom;
                thickness.Left = _basePadding.Value.Left;
                thickness.Right = _basePadding.Value.Right;

                // Example with base padding Left 2, Top 3, Right 4, Bottom 5, ItemCount 1,
                // ItemHeight 20, VerticalTweaking 4 and HorizontalTweaking 6: Bottom becomes 5 +
                // 20 + 4 = 29, Left becomes 2 + 6 = 8, and Top 3 and Right 4 stay. With ItemCount
                // 0 or negative, only Left changes.
                if (ItemCount == 1)
                {
                    thickness.Bottom += ItemHeight*Convert.ToDouble(ItemCount);
                    thickness.Bottom += VerticalTweaking;
                }
                else if (ItemCount > 1)
                {
                    // With more than one item, Top is replaced rather than added to; after both
                    // assignments it equals VerticalTweaking, while Bottom and Right keep their
                    // base values.
                    thickness.Top = ItemHeight*Convert.ToDouble(ParentMenuItemCount);
                    thickness.Top = VerticalTweaking;
                }

                // Applies in every UseMenuCount case, including ItemCount 0, and is added to the
                // base Left, not to the current padding.
                thickness.Left += HorizontalTweaking;
                AssociatedObject.Padding = thickness;
            }
            else
            {
                // Starts from the current padding, not the recorded base, but Top and Left are
                // then overwritten, so repeated loads give the same result. Example: current
                // padding Left 2, Top 3, Right 4, Bottom 5 with VerticalTweaking 4 and
                // HorizontalTweaking 6 becomes Left 6, Top 4, Right 4, Bottom 5.
                var thickness = new Thickness();
                thickness.Top = AssociatedObject.Padding.Top;
                thickness.Bottom = AssociatedObject.Padding.Bottom;
                thickness.Left = AssociatedObject.Padding.Left;
                thickness.Right = AssociatedObject.Padding.Right;
                thickness.Top = VerticalTweaking;
                thickness.Left = HorizontalTweaking;
                AssociatedObject.Padding = thickness;
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removing the handler stops further Loaded events from rewriting the padding. Padding
            // already written stays in place.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;


        }

        /// <summary>
        /// Nested in the behavior, so XAML refers to it as
        /// RadMenuItemTemplatePlaceBehavior.PlacementOptions.
        /// </summary>
        public enum PlacementOptions
        {
            None,
            UseMenuCount,
            UseAbsoluteMeasure
        }
    }
}
