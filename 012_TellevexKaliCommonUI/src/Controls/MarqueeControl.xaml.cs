/*
 * Scrolls one line of text across a canvas from right to left, repeating forever. MarqueeContent
 * supplies the text shown in tbmarquee, and Duration gives the seconds one pass takes. Animate
 * works out the vertical centring and the start and end points from the current rendered sizes. It
 * is rerun on Loaded, on each size change and on each Duration change.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Tellevex.Kali.CommonUI.Controls
{
    /// <summary>
    /// Interaction logic for MarqueeControl.xaml
    /// </summary>
    public partial class MarqueeControl : UserControl
    {
        #region MarqueeContent Property

        /// <summary>
        /// Defines the Dependency Property instance for the MarqueeContent Property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("MarqueeContent", typeof(string),
            typeof(MarqueeControl),
            new PropertyMetadata(MarqueeContentValueChanged));

        #endregion

        #region Duration Property

        /// <summary>
        /// Defines the Dependency Property instance for the Duration Property
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double),
            typeof(MarqueeControl),
            new PropertyMetadata(DurationValueChanged));

        #endregion

        private readonly Storyboard _sb = new Storyboard();
        private readonly DoubleAnimation _da = new DoubleAnimation();

        public MarqueeControl()
        {
            InitializeComponent();

            this.canvas.Height = this.Height;
            this.canvas.Width = this.Width;

            // Animate reads ActualWidth and ActualHeight, which are zero until layout has run. It
            // is therefore hooked to Loaded and repeated on resize.
            this.Loaded += Animate;
            this.SizeChanged += OnSizeChanged;
            Duration = 5.0;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Animate(sender, e);
        }

        public string MarqueeContent
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Handles changes to the MarqueeContent property.
        /// </summary>
        private static void MarqueeContentValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var marquee = sender as MarqueeControl;
            // A null value is shown as empty text.
            marquee.tbmarquee.Text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
        }

        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Duration property.
        /// </summary>
        private static void DurationValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var marquee = sender as MarqueeControl;
            marquee.Animate(sender, null);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "WPF always sends in an argument")]
        private void Animate(object sender, RoutedEventArgs e)
        {
            // Example: a canvas 30 high and text 16 high give a difference of 14, so a top margin
            // of 7 centres the text vertically.
            var heightDifference = this.canvas.ActualHeight - this.tbmarquee.ActualHeight;

            this.tbmarquee.Margin = new Thickness(0, heightDifference / 2, 0, 0);
            // Canvas.Right is the property being animated. From puts the text's right edge one
            // text width past the canvas's right edge, just out of view. To puts that edge at the
            // canvas's left edge, just gone. For a canvas 200 wide and text 80 wide, the text
            // travels 280 units a pass, which is 56 a second at the 5-second value set in the
            // constructor.
            _da.From = -this.tbmarquee.ActualWidth;
            _da.To = this.canvas.ActualWidth;
            _da.RepeatBehavior = RepeatBehavior.Forever;
            _da.Duration = new Duration(System.TimeSpan.FromSeconds(Duration));
            // Beginning a new animation on the same property replaces the running one, so repeated
            // calls restart the scroll rather than stacking animations.
            this.tbmarquee.BeginAnimation(Canvas.RightProperty, _da);
        }

        private void Marquee_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _sb.Pause();
        }

        private void Marquee_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _sb.Resume();
        }
    }
}
