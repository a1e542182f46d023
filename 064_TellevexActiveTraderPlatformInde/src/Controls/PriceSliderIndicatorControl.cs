/*
 * Defines a templated WPF control that marks a price on the price slider. It exposes the price,
 * indicator kind, brush, display and cluster texts, an offset and an item template as dependency
 * properties for its template to bind to. Its position offset comes from
 * PriceSliderPositionManager, which receives the control itself. After a template that supplies a
 * Grid named PartLayoutRoot is applied, pointing at the control moves it to the LabelVisible
 * visual state, and leaving moves it to LabelCollapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Declares the template contract: one Grid part, plus two states in the LabelStates group that
    /// the hover handlers switch between.
    /// </summary>
    [TemplatePart(Name = LayoutRootPart, Type = typeof (Grid))]
    [TemplateVisualState(Name = LabelVisibleState, GroupName = LabelStatesGroupName)]
    [TemplateVisualState(Name = LabelCollapsedState, GroupName = LabelStatesGroupName)]
    public class PriceSliderIndicatorControl : Control, IPriceSliderPositionControl, IPriceSliderPosition
    {
        private const string LabelStatesGroupName = "LabelStates";
        private const string LabelCollapsedState = "LabelCollapsed";
        private const string LabelVisibleState = "LabelVisible";

        private const string LayoutRootPart = "PartLayoutRoot";

        /// <summary>
        /// Grid taken from the current template. It is null before OnApplyTemplate runs or when the
        /// template lacks the part. A non-null value also means the hover handlers are attached.
        /// </summary>
        private Grid _layoutRoot;

        public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(double),
            typeof(PriceSliderIndicatorControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IndicatorTypeProperty = DependencyProperty.Register("IndicatorType",
            typeof(IndicatorType), typeof(PriceSliderIndicatorControl), new PropertyMetadata(IndicatorType.None));

        public static readonly DependencyProperty IndicatorBrushProperty = DependencyProperty.Register("IndicatorBrush",
            typeof(Brush), typeof(PriceSliderIndicatorControl), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText",
            typeof(string), typeof(PriceSliderIndicatorControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClusterTextProperty = DependencyProperty.Register("ClusterText",
            typeof(string), typeof(PriceSliderIndicatorControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TransformOffsetProperty =
            DependencyProperty.Register("TransformOffset", typeof(double), typeof(PriceSliderIndicatorControl),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty IndicatorTemplateProperty =
            DependencyProperty.Register("IndicatorTemplate", typeof (DataTemplate), typeof (PriceSliderIndicatorControl), new PropertyMetadata(null));

        static PriceSliderIndicatorControl()
        {
            // Points the default style key at this type so WPF looks up this control's own theme
            // style and template instead of the base Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PriceSliderIndicatorControl),
                new FrameworkPropertyMetadata(typeof(PriceSliderIndicatorControl)));
        }

        public double Price
        {
            get { return (double)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        public IndicatorType IndicatorType
        {
            get { return (IndicatorType)GetValue(IndicatorTypeProperty); }
            set { SetValue(IndicatorTypeProperty, value); }
        }

        public Brush IndicatorBrush
        {
            get { return (Brush)GetValue(IndicatorBrushProperty); }
            set { SetValue(IndicatorBrushProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public string ClusterText
        {
            get { return (string)GetValue(ClusterTextProperty); }
            set { SetValue(ClusterTextProperty, value); }
        }

        public double TransformOffset
        {
            get
            {
                // A stored NaN reads back as 0, so offset arithmetic never receives NaN. For
                // example, a stored NaN returns 0 and a stored 12.5 returns 12.5. The setter still
                // stores whatever it is given.
                if (double.IsNaN((double)GetValue(TransformOffsetProperty)))
                {
                    return 0;
                }
                return (double)GetValue(TransformOffsetProperty);
            }
            set { SetValue(TransformOffsetProperty, value); }
        }

        public double PositionIndicatorOffset
        {
            // Recomputed on every read by handing this control to the position manager, and
            // nothing is cached here.
            get { return PriceSliderPositionManager.CalculatePositionIndicatorOffset(this); }
        }

        public DataTemplate IndicatorTemplate
        {
            get { return (DataTemplate) GetValue(IndicatorTemplateProperty); }
            set { SetValue(IndicatorTemplateProperty, value); }
        }

        private void OnMouseEnterIndicator(object sender, MouseEventArgs mouseEventArgs)
        {
            // Passing true asks the template to play its visual transitions instead of switching
            // states instantly.
            VisualStateManager.GoToState(this, LabelVisibleState, true);
        }

        private void OnMouseLeaveLabel(object sender, MouseEventArgs mouseEventArgs)
        {
            VisualStateManager.GoToState(this, LabelCollapsedState, true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // When a new template is applied, the handlers added for the previous one are removed
            // first so each hover does not fire twice.
            if (_layoutRoot != null)
            {
                this.MouseEnter -= OnMouseEnterIndicator;
                this.MouseLeave -= OnMouseLeaveLabel;
            }

            // The as-cast yields null when the part is missing or is not a Grid, and the control
            // then runs without hover label switching.
            _layoutRoot = GetTemplateChild(LayoutRootPart) as Grid;

            if (_layoutRoot != null)
            {
                // The handlers are attached to the control itself rather than the grid, so
                // entering any part of the control triggers the states.
                this.MouseEnter += OnMouseEnterIndicator;
                this.MouseLeave += OnMouseLeaveLabel;
            }
        }
    }
}
