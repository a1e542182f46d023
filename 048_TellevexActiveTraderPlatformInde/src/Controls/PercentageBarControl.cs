using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// This control shows the percentage of up, unchanged and down stocks as 3 bars with different colors
    /// </summary>
    [TemplatePart(Name = PART_GRID_NAME, Type = typeof(Grid))]
    [TemplatePart(Name = PART_RIGHT_TEXT_NAME, Type = typeof(TextBlock))]
    [TemplatePart(Name = PART_LEFT_TEXT_NAME, Type = typeof(TextBlock))]
    public class PercentageBarControl : Control
    {
        /// <summary>
        /// These names must match the x:Name values in the control template; OnApplyTemplate looks
        /// the parts up by these strings.
        /// </summary>
        private const string PART_GRID_NAME = "PART_Grid";
        private const string PART_LEFT_TEXT_NAME = "PART_LeftText";
        private const string PART_RIGHT_TEXT_NAME = "PART_RightText";

        /// <summary>
        /// Each part is null when the template lacks it or it has another type; RedrawControl does
        /// nothing until the grid is found.
        /// </summary>
        protected Grid partGrid;
        protected TextBlock partLeftText;
        protected TextBlock partRightText;

        #region Dependency Properties

        /// <summary>
        /// The dependency property for the Left Percentage (Adv/Up Bar)
        /// </summary>
        public static readonly DependencyProperty LeftPercentageProperty = DependencyProperty.Register("LeftPercentage", typeof(double), typeof(PercentageBarControl), new PropertyMetadata((double)70, OnLeftPercentageChanged));

        /// <summary>
        /// The dependency property for the Right Percentage (Decl/Down Bar)
        /// </summary>
        public static readonly DependencyProperty RightPercentageProperty = DependencyProperty.Register("RightPercentage", typeof(double), typeof(PercentageBarControl), new PropertyMetadata((double)20, OnRightPercentageChanged));

        /// <summary>
        /// The dependency property for Left Bar Color 
        /// </summary>
        public static readonly DependencyProperty LeftBarColorProperty = DependencyProperty.Register("LeftBarColor", typeof(Brush), typeof(PercentageBarControl), new PropertyMetadata(null));

        /// <summary>
        /// The dependency property for Right Bar Color
        /// </summary>
        public static readonly DependencyProperty RightBarColorProperty = DependencyProperty.Register("RightBarColor", typeof(Brush), typeof(PercentageBarControl), new PropertyMetadata(null));

        /// <summary>
        /// The dependency property for Center Bar Color
        /// </summary>
        public static readonly DependencyProperty CenterBarColorProperty = DependencyProperty.Register("CenterBarColor", typeof(Brush), typeof(PercentageBarControl), new PropertyMetadata(null));

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PercentageBarControl"/> class.
        /// </summary>
        public PercentageBarControl()
        {
        }

        /// <summary>
        /// Initializes the <see cref="PercentageBarControl"/> class.
        /// </summary>
        static PercentageBarControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PercentageBarControl), new FrameworkPropertyMetadata(typeof(PercentageBarControl)));

        } 
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The "as" casts leave a field null rather than throw when the template lacks the part
            // or it has another type.
            partGrid = GetTemplateChild(PART_GRID_NAME) as Grid;
            partLeftText = GetTemplateChild(PART_LEFT_TEXT_NAME) as TextBlock;
            partRightText = GetTemplateChild(PART_RIGHT_TEXT_NAME) as TextBlock;
            // Redraw here because percentage changes that arrive before the template is applied
            // are skipped while partGrid is still null.
            RedrawControl();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Left percentage.
        /// </summary>
        [System.ComponentModel.Category("Bar Properties")]
        public double LeftPercentage
        {
            get { return (double) GetValue(LeftPercentageProperty); }
            set { SetValue(LeftPercentageProperty, value); }
        }

        /// <summary>
        /// Every change to LeftPercentage resizes the columns at once.
        /// </summary>
        protected static void OnLeftPercentageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PercentageBarControl ctrl = d as PercentageBarControl;
            // This callback is only registered for PercentageBarControl, so d is always that type
            // here.
            ctrl.RedrawControl();
        }


        /// <summary>
        /// Gets or sets the Right percentage.
        /// </summary>
        [System.ComponentModel.Category("Bar Properties")]
        public double RightPercentage
        {
            get { return (double) GetValue(RightPercentageProperty); }
            set { SetValue(RightPercentageProperty, value); }
        }

        protected static void OnRightPercentageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PercentageBarControl ctrl = d as PercentageBarControl;
            ctrl.RedrawControl();
        }

        /// <summary>
        /// Gets or sets the left bar color.
        /// </summary>
        /// <value>The color of the left bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush LeftBarColor
        {
            get { return (Brush) GetValue(LeftBarColorProperty); }
            set { SetValue(LeftBarColorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the right bar color.
        /// </summary>
        /// <value>The color of the right bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush RightBarColor
        {
            get { return (Brush) GetValue(RightBarColorProperty); }
            set { SetValue(RightBarColorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the center bar color.
        /// </summary>
        /// <value>The color of the center bar.</value>
        [System.ComponentModel.Category("Brushes")]
        public Brush CenterBarColor
        {
            get { return (Brush) GetValue(CenterBarColorProperty); }
            set { SetValue(CenterBarColorProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The partGrid has 3 columns, we need to give them different width based on ratio.
        /// </summary>
        public void RedrawControl()
        {
            if (partGrid != null)
            {
                try
                {
                    // The grid needs at least three columns: 0 for the left bar, 1 for the center
                    // and 2 for the right; with fewer, nothing is resized.
                    if (partGrid.ColumnDefinitions.Count > 2)
                    {
                        double leftValue = LeftPercentage;
                        // Values from 0.1 up to but not including 1 are raised to 1 so a tiny
                        // share still gets a visible bar; values below 0.1, including 0, stay as
                        // they are.
                        if (leftValue < 1.0 && leftValue >= 0.1)
                            leftValue = 1;
                       
                        double rightValue = RightPercentage;
                        if (rightValue < 1.0 && RightPercentage >= 0.1)
                            rightValue = 1;
                        // The center column takes what is left of 100. For example, left 0.5 and
                        // right 30 give left 1, right 30 and center 69.
                        double centerValue = 100 - leftValue - rightValue;
                        // Star widths are relative to each other, so dividing by 100 keeps the
                        // proportions: 1, 69 and 30 become 0.01, 0.69 and 0.3 of the grid.
                        partGrid.ColumnDefinitions[0].Width = new GridLength(leftValue / 100, GridUnitType.Star);
                        partGrid.ColumnDefinitions[2].Width = new GridLength(rightValue / 100, GridUnitType.Star);
                        // When the left and right add up to 100 or more, the center would be zero
                        // or negative, so it is given a fixed width of 0 instead, since a negative
                        // star width is not allowed.
                        if (centerValue <= 0.0)
                            partGrid.ColumnDefinitions[1].Width = new GridLength(0);
                        else
                            partGrid.ColumnDefinitions[1].Width = new GridLength(centerValue / 100, GridUnitType.Star);
                    
                        
                    }

                }
                catch
                {
                }
            }

        }
        #endregion
    }
}
