/*
 * Drives the visual states of a templated drag indicator. Three bool dependency properties choose
 * a state in the DateRangeStates group, and mouse enter and leave switch the CommonStates group
 * between MouseOver and Normal. Setting any date flag to true clears the other two, so at most one
 * stays true, and moves to its state with a transition. Setting a flag to false changes no state.
 * OnApplyTemplate applies the current date state again, without a transition, once the template
 * exists. HeaderText and HeaderContainerMargin are plain values for the template to bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "AfterDate", GroupName = "DateRangeStates")]
    [TemplateVisualState(Name = "BeforeDate", GroupName = "DateRangeStates")]
    [TemplateVisualState(Name = "ValidDate", GroupName = "DateRangeStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    public class VerticalChartDragIndicator : Control
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so template bindings get text even when
        /// nothing is set.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof (string), typeof (VerticalChartDragIndicator), new PropertyMetadata(string.Empty));
        public string HeaderText
        {
            get
            {
                return (string)GetValue(HeaderTextProperty);
            }
            set
            {
                SetValue(HeaderTextProperty, value);
            }
        }

        public static readonly DependencyProperty IsBeforeDateProperty = DependencyProperty.Register("IsBeforeDate", typeof (bool), typeof (VerticalChartDragIndicator), new PropertyMetadata(false, OnIsBeforeDatePropertyChanged));
        public bool IsBeforeDate
        {
            get
            {
                return (bool)GetValue(IsBeforeDateProperty);
            }
            set
            {
                SetValue(IsBeforeDateProperty, value);
            }
        }

        /// <summary>
        /// Example: with IsValidDate true, setting IsBeforeDate to true sets IsValidDate to false.
        /// That callback sees false and returns. IsAfterDate is already false, so nothing changes
        /// there, and the control then moves to BeforeDate.
        /// </summary>
        private static void OnIsBeforeDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A false value is ignored, so switching off the only true flag leaves the last date
            // state showing.
            if ((bool)e.NewValue)
            {
                VerticalChartDragIndicator verticalChartDragIndicator = (VerticalChartDragIndicator)d;

                // Make sure only one state can be set.
                verticalChartDragIndicator.IsValidDate = false;
                verticalChartDragIndicator.IsAfterDate = false;
                VisualStateManager.GoToState(verticalChartDragIndicator, "BeforeDate", true);
            }
        }

        public static readonly DependencyProperty IsValidDateProperty = DependencyProperty.Register("IsValidDate", typeof (bool), typeof (VerticalChartDragIndicator), new PropertyMetadata(false, OnIsValidDatePropertyChanged));
        public bool IsValidDate
        {
            get
            {
                return (bool)GetValue(IsValidDateProperty);
            }
            set
            {
                SetValue(IsValidDateProperty, value);
            }
        }

        /// <summary>
        /// Same pattern as the before-date callback: clear the other two flags, then show
        /// ValidDate.
        /// </summary>
        private static void OnIsValidDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                VerticalChartDragIndicator verticalChartDragIndicator = (VerticalChartDragIndicator)d;

                // Make sure only one state can be set.
                verticalChartDragIndicator.IsBeforeDate = false;
                verticalChartDragIndicator.IsAfterDate = false;
                VisualStateManager.GoToState(verticalChartDragIndicator, "ValidDate", true);
            }
        }

        public static readonly DependencyProperty IsAfterDateProperty = DependencyProperty.Register("IsAfterDate", typeof (bool), typeof (VerticalChartDragIndicator), new PropertyMetadata(false, OnIsAfterDatePropertyChanged));
        public bool IsAfterDate
        {
            get
            {
                return (bool)GetValue(IsAfterDateProperty);
            }
            set
            {
                SetValue(IsAfterDateProperty, value);
            }
        }

        /// <summary>
        /// Same pattern again: clear the valid and before flags, then show AfterDate.
        /// </summary>
        private static void OnIsAfterDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                VerticalChartDragIndicator verticalChartDragIndicator = (VerticalChartDragIndicator)d;

                // Make sure only one state can be set.
                verticalChartDragIndicator.IsValidDate = false;
                verticalChartDragIndicator.IsBeforeDate = false;
                VisualStateManager.GoToState(verticalChartDragIndicator, "AfterDate", true);
            }
        }

        /// <summary>
        /// Defaults to a zero margin on all four sides.
        /// </summary>
        public static readonly DependencyProperty HeaderContainerMarginProperty = DependencyProperty.Register("HeaderContainerMargin", typeof (Thickness), typeof (VerticalChartDragIndicator), new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        public Thickness HeaderContainerMargin
        {
            get
            {
                return (Thickness)GetValue(HeaderContainerMarginProperty);
            }
            set
            {
                SetValue(HeaderContainerMarginProperty, value);
            }
        }

        public VerticalChartDragIndicator()
        {
            DefaultStyleKey = typeof(VerticalChartDragIndicator);
        }

        /// <summary>
        /// Date flags set before the template exists have no visual states to move to, so the
        /// matching state is applied here. The order is before, valid, then after. If no flag is
        /// true, no date state is chosen and the template keeps its default look.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (IsBeforeDate)
            {
                VisualStateManager.GoToState(this, "BeforeDate", false);
            }
            else if (IsValidDate)
            {
                VisualStateManager.GoToState(this, "ValidDate", false);
            }
            else if (IsAfterDate)
            {
                VisualStateManager.GoToState(this, "AfterDate", false);
            }
        }

        /// <summary>
        /// MouseOver and Normal belong to CommonStates, a separate group from DateRangeStates, so
        /// hovering does not disturb the date state.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
        }
    }
}
