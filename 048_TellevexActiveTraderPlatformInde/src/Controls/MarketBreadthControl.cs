using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Shows a stock label together with its left (Adv/Up) and right (Decl/Down) percentages and texts.
    /// </summary>
    public class MarketBreadthControl : Control
    {
        #region Fields
        #region Dependency Properties

        /// <summary>
        /// The dependency property for StockText
        /// </summary>
        public static readonly DependencyProperty StockTextProperty = DependencyProperty.Register("StockText", typeof(string), typeof(MarketBreadthControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The dependency property for the Left Percentage (Adv/Up Bar)
        /// </summary>
        public static readonly DependencyProperty LeftPercentageProperty = DependencyProperty.Register("LeftPercentage", typeof(double), typeof(MarketBreadthControl), new PropertyMetadata((double)70));

        /// <summary>
        /// The dependency property for the Left Text (Adv/Up)
        /// </summary>
        public static readonly DependencyProperty LeftTextProperty = DependencyProperty.Register("LeftText", typeof(string), typeof(MarketBreadthControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The dependency property for the Right Percentage (Decl/Down Bar)
        /// </summary>
        public static readonly DependencyProperty RightPercentageProperty = DependencyProperty.Register("RightPercentage", typeof(double), typeof(MarketBreadthControl), new PropertyMetadata((double)20));

        /// <summary>
        /// The dependency property for the Right Text (Decl/Down)
        /// </summary>
        public static readonly DependencyProperty RightTextProperty = DependencyProperty.Register("RightText", typeof(string), typeof(MarketBreadthControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The dependency property for Left Bar Color 
        /// </summary>
        public static readonly DependencyProperty LeftBarColorProperty = DependencyProperty.Register("LeftBarColor", typeof(Brush), typeof(MarketBreadthControl), new PropertyMetadata(null));

        /// <summary>
        /// The dependency property for Right Bar Color
        /// </summary>
        public static readonly DependencyProperty RightBarColorProperty = DependencyProperty.Register("RightBarColor", typeof(Brush), typeof(MarketBreadthControl), new PropertyMetadata(null));

        /// <summary>
        /// The dependency property for Center Bar Color
        /// </summary>
        public static readonly DependencyProperty CenterBarColorProperty = DependencyProperty.Register("CenterBarColor", typeof(Brush), typeof(MarketBreadthControl), new PropertyMetadata(null));

        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MarketBreadthControl"/> class.
        /// </summary>
        public MarketBreadthControl()
        {
        }

        /// <summary>
        /// Initializes the <see cref="MarketBreadthControl"/> class.
        /// </summary>
        static MarketBreadthControl()
        {
            // Without this override the control would use the Control base style and show no
            // template; the default style must be keyed to this type in the theme dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MarketBreadthControl), new FrameworkPropertyMetadata(typeof(MarketBreadthControl)));

        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the stock text.
        /// </summary>
        [System.ComponentModel.Category("MarketBreadthControl Properties")]
        public string StockText
        {
            // StockText defaults to an empty string, never null, unless a caller sets null.
            get { return (string)GetValue(StockTextProperty); }
            set { SetValue(StockTextProperty, value); }
        }


        /// <summary>
        /// Gets or sets the Left percentage.
        /// </summary>
        [System.ComponentModel.Category("MarketBreadthControl Properties")]
        public double LeftPercentage
        {
            // The default of 70 here and 20 on the right leaves 10 for the unchanged part when the
            // two are used as percentages of 100.
            get { return (double)GetValue(LeftPercentageProperty); }
            set { SetValue(LeftPercentageProperty, value); }
        }


        /// <summary>
        /// Gets or sets the left text.
        /// </summary>
        [System.ComponentModel.Category("MarketBreadthControl Properties")]
        public string LeftText
        {
            // LeftText and RightText default to empty strings, so unbound labels render blank.
            get { return (string)GetValue(LeftTextProperty); }
            set { SetValue(LeftTextProperty, value); }
        }


        /// <summary>
        /// Gets or sets the Right percentage.
        /// </summary>
        [System.ComponentModel.Category("MarketBreadthControl Properties")]
        public double RightPercentage
        {
            get { return (double)GetValue(RightPercentageProperty); }
            set { SetValue(RightPercentageProperty, value); }
        }


        /// <summary>
        /// Gets or sets the right text.
        /// </summary>
        [System.ComponentModel.Category("MarketBreadthControl Properties")]
        public string RightText
        {
            get { return (string)GetValue(RightTextProperty); }
            set { SetValue(RightTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left bar color.
        /// </summary>
        /// <value>The color of the left bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush LeftBarColor
        {
            // The three brushes default to null, so each bar has no fill until the template or a
            // caller supplies one.
            get { return (Brush)GetValue(LeftBarColorProperty); }
            set { SetValue(LeftBarColorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the right bar color.
        /// </summary>
        /// <value>The color of the right bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush RightBarColor
        {
            get { return (Brush)GetValue(RightBarColorProperty); }
            set { SetValue(RightBarColorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the center bar color.
        /// </summary>
        /// <value>The color of the center bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush CenterBarColor
        {
            get { return (Brush)GetValue(CenterBarColorProperty); }
            set { SetValue(CenterBarColorProperty, value); }
        }

        #endregion


    }
}
