/*
 * Draws a high/low range bar whose visual tree comes from a control template and places a
 * current-value indicator inside it. The constructor listens for the control's own size changes,
 * OnApplyTemplate picks up the two named template parts and tracks the root panel's size, and
 * PositionIndicator combines both stored sizes with Percent and IsInverted to set the indicator's
 * Canvas offsets. Repositioning is triggered by a control resize or a Percent change; High, Low
 * and Current are stored but never move the indicator.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
	
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;

	/// <summary>
	/// The template must supply a Panel and a Path under these names; the Path is positioned
	/// through Canvas attached properties.
	/// </summary>
	[TemplatePart(Name = RootPanelPartName,         Type = typeof(Panel))]
    [TemplatePart(Name = CurrentIndicatorPartName,  Type = typeof(Path))]
	public class HiLoBar : Control {

		private const String RootPanelPartName = "PART_RootPanel";
		private const String CurrentIndicatorPartName = "PART_CurrentIndicator";

		Panel _rootPanel = null;
		Path _currentIndicator = null;
		/// <summary>
		/// Both sizes start as Size.Empty until the first layout pass reports a real size, which
		/// PositionIndicator uses as its not-ready signal.
		/// </summary>
		Size _rootPanelSize = Size.Empty, _controlSize = Size.Empty;

		public HiLoBar() : 
		base() {
			this.SizeChanged += OnSizeChanged;
		}

		public double High {
			get { return (Double)GetValue(HighProperty); }
			set { SetValue(HighProperty, value); }
		}

		public double Low {
			get { return (Double)GetValue(LowProperty); }
			set { SetValue(LowProperty, value); }
		}

		public double Current {
			get { return (Double)GetValue(CurrentProperty); }
			set { SetValue(CurrentProperty, value); }
		}

		public bool IsInverted {
			get { return (bool)GetValue(IsInvertedProperty); }
			set { SetValue(IsInvertedProperty, value); }
		}

		public Brush QuartileDividerBrush { 
			get { return (Brush)GetValue(QuartileDividerBrushProperty); }
			set { SetValue(QuartileDividerBrushProperty, value); }
		}

		public Brush SeriesBrush {
			get { return (Brush)GetValue(SeriesBrushProperty); }
			set { SetValue(SeriesBrushProperty, value); }
		}
        
        public double Percent {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

		public String HeaderText {
			get { return (String)GetValue(HeaderTextProperty); }
			set { SetValue(HeaderTextProperty, value); }
		}

		public override void OnApplyTemplate() {
			
			base.OnApplyTemplate();

			_rootPanel = GetTemplateChild(RootPanelPartName) as Panel;
			_currentIndicator = GetTemplateChild(CurrentIndicatorPartName) as Path;

            // OnApplyTemplate assumes the root panel part exists. This handler only records the
            // size and does not reposition, so a new panel height takes effect at the next control
            // resize or Percent change.
            _rootPanel.SizeChanged += (s,e) => {
                _rootPanelSize = e.NewSize;
            };

		}
                
        /// <summary>
        /// Centres the indicator horizontally at Percent of the control width and vertically on a
        /// fixed fraction of the panel height, set by IsInverted.
        /// </summary>
        private void PositionIndicator() {

            // Returns early when there is no indicator part or the root panel has not been
            // measured yet.
            if (_currentIndicator == null || _rootPanelSize == Size.Empty)
                return;

            // Uses the path geometry's bounds so the indicator's centre, not its top-left corner,
            // lands on the target point.
            var width = _currentIndicator.Data.Bounds.Width;
            var height = _currentIndicator.Data.Bounds.Height;
            var controlWidth = _controlSize.Width;
            var panelHeight = _rootPanelSize.Height;

            // Example: Percent 25, control width 200 and indicator width 10 give (0.25 × 200) − 5
            // = 45.
            Canvas.SetLeft(_currentIndicator, ((Percent / 100) * controlWidth) - width/2);  

			// With a panel height of 50 and an indicator height of 10, the top is 30 − 5 = 25 when
			// inverted and 20 − 5 = 15 otherwise.
			if (IsInverted) {
				Canvas.SetTop(_currentIndicator, panelHeight * 0.6 - height/2);
			} else {
				Canvas.SetTop(_currentIndicator, panelHeight * 0.4 - height/2);
			}
        }

		static HiLoBar() {

			IsInvertedProperty = DependencyProperty.Register(
                "IsInverted", 
                typeof(bool), 
                typeof(HiLoBar), 
                new PropertyMetadata(false)
            );

			QuartileDividerBrushProperty = DependencyProperty.Register(
				"QuartileDividerBrush", 
                typeof(Brush), 
                typeof(HiLoBar), 
                new PropertyMetadata(new SolidColorBrush(ColorConstants.White))
            );

			SeriesBrushProperty = DependencyProperty.Register(
                "SeriesBrush", 
                typeof(Brush), 
                typeof(HiLoBar), 
                new PropertyMetadata(new SolidColorBrush(ColorConstants.Blue))
            );

			PercentProperty = DependencyProperty.Register(
				"Percent", 
                typeof(double), 
                typeof(HiLoBar), 
                new PropertyMetadata(0.0, (s, e) => ((HiLoBar)s).PositionIndicator())
            );

			HighProperty = DependencyProperty.Register(
				"High", 
                typeof(double), 
                typeof(HiLoBar), 
                new PropertyMetadata(0.0)
            );

			CurrentProperty = DependencyProperty.Register(
				"Current", 
                typeof(double), 
                typeof(HiLoBar), 
                new PropertyMetadata(0.0)
            );

			LowProperty = DependencyProperty.Register(
				"Low", 
                typeof(double), 
                typeof(HiLoBar), 
                new PropertyMetadata(0.0)
            );

			HeaderTextProperty = DependencyProperty.Register(
                "HeaderText", 
                typeof(String), 
                typeof(HiLoBar), 
                new PropertyMetadata("")
            );

			// Makes the default style be looked up by the HiLoBar type, which is where the
			// template parts come from.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HiLoBar), new FrameworkPropertyMetadata(typeof(HiLoBar)));
		}

		public static readonly DependencyProperty IsInvertedProperty;
		
		public static readonly DependencyProperty QuartileDividerBrushProperty;

		public static readonly DependencyProperty SeriesBrushProperty;

		public static readonly DependencyProperty PercentProperty;

		public static readonly DependencyProperty HighProperty;

		public static readonly DependencyProperty CurrentProperty;

		public static readonly DependencyProperty LowProperty;

		public static readonly DependencyProperty HeaderTextProperty;

		/// <summary>
		/// Stores the new control size before repositioning, because PositionIndicator reads the
		/// width from the stored field.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
			_controlSize = e.NewSize;
            PositionIndicator();
		}
	}
}
