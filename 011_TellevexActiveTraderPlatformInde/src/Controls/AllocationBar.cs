using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// A bar split into two parts. Value1 and Value2 are the fractions of the bar given to each
    /// part, painted with Value1Fill and Value2Fill, and DividerBrush draws the line between them.
    /// How it is drawn comes from its default style.
    /// </summary>
    public class AllocationBar : Control
    {
        /// <summary>
        /// The DependencyProperty definition of the DividerBrush property
        /// A color of this brush will be used to defide bar Value1 and bar Value2 from each other.
        /// </summary>
        public static readonly DependencyProperty DividerBrushProperty = DependencyProperty.Register("DividerBrush",
                                                                                                      typeof(Brush),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (new SolidColorBrush(ColorConstants.Black)));

        /// <summary>
        /// The DependencyProperty definition of the BarHeight property
        /// Bar height in pixels.
        /// </summary>
        public static readonly DependencyProperty BarHeightProperty = DependencyProperty.Register("BarHeight",
                                                                                                      typeof(double),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (8d));

        /// <summary>
        /// The DependencyProperty definition of the Value1 property.
        /// Percent of Value1 to be filled with Value1Fill brush of the bar.
        /// Value1 + Value2 should be equal to 1d.
        /// </summary>
        public static readonly DependencyProperty Value1Property = DependencyProperty.Register("Value1",
                                                                                                      typeof(double),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (0d));

        /// <summary>
        /// The DependencyProperty definition of the Value2 property.
        /// Percent of Value2 to be filled with Value2Fill brush of the bar.
        /// Value1 + Value2 should be equal to 1d.
        /// </summary>
        public static readonly DependencyProperty Value2Property = DependencyProperty.Register("Value2",
                                                                                                      typeof(double),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (0d));

        /// <summary>
        /// The DependencyProperty definition of the Value1Fill property.
        /// All background of the bar with Value1 percent will be filled with Value1Fill color of the brush.
        /// </summary>
        public static readonly DependencyProperty Value1FillProperty = DependencyProperty.Register("Value1Fill",
                                                                                                      typeof(Brush),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (new SolidColorBrush(ColorConstants.Transparent)));

        /// <summary>
        /// The DependencyProperty definition of the Value2Fill property.
        /// All background of the bar with Value2 percent will be filled with Value2Fill color of the brush.
        /// </summary>
        public static readonly DependencyProperty Value2FillProperty = DependencyProperty.Register("Value2Fill",
                                                                                                      typeof(Brush),
                                                                                                      typeof(AllocationBar),
                                                                                                      new PropertyMetadata
                                                                                                          (new SolidColorBrush(ColorConstants.Transparent)));

        /// <summary>
        /// Without this override the control would keep the Control default style key and never
        /// find the AllocationBar template in the theme resources.
        /// </summary>
        static AllocationBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AllocationBar), 
                new FrameworkPropertyMetadata(typeof(AllocationBar)));
        }

        public double BarHeight
        {
            // This defaults to 8 pixels. It is a separate property from the control's own Height.
            get { return (double) GetValue(BarHeightProperty); }
            set { SetValue(BarHeightProperty, value); }
        }

        public Brush DividerBrush
        {
            // The default brush object is created once in the metadata and shared by every
            // AllocationBar that has not set its own brush. This applies to the fill brushes too.
            get { return (Brush) GetValue(DividerBrushProperty); }
            set { SetValue(DividerBrushProperty, value); }
        }

        public double Value1
        {
            // Defaults to 0. None of the value properties coerces or validates its input, so any
            // double is stored as given.
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }

        public double Value2
        {
            // Value2 is not derived from Value1. The control does not keep their sum at 1, so the
            // two must be set together, for example 0.3 and 0.7.
            get { return (double)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        public Brush Value1Fill
        {
            // Defaults to transparent. Until both fills are set, only the divider is visible.
            get { return (Brush) GetValue(Value1FillProperty); }
            set { SetValue(Value1FillProperty, value); }
        }

        public Brush Value2Fill
        {
            get { return (Brush) GetValue(Value2FillProperty); }
            set { SetValue(Value2FillProperty, value); }
        }
    }
}
