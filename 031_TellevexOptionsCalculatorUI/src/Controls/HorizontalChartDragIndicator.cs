/*
 * A templated control that marks a price on a chart. Its header text lives in a dependency
 * property, and its template declares visual states in three groups. The class drives only the
 * CommonStates group itself, switching between MouseOver and Normal as the pointer enters and
 * leaves. Nothing in this class sets the PriceRangeStates or ProximityStates groups.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    /// <summary>
    /// The draggable marker of a price on the probability chart (last quote, target prices); the
    /// horizontal counterpart of <see cref="VerticalChartDragIndicator"/>. TargetPriceIndicators
    /// places it and switches its price-range and proximity states.
    /// </summary>
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "AboveMaxPrice", GroupName = "PriceRangeStates")]
    [TemplateVisualState(Name = "BelowMinPrice", GroupName = "PriceRangeStates")]
    [TemplateVisualState(Name = "InNormalPriceRange", GroupName = "PriceRangeStates")]
    [TemplateVisualState(Name = "NormalProximity", GroupName = "ProximityStates")]
    [TemplateVisualState(Name = "CloseProximityTop", GroupName = "ProximityStates")]
    [TemplateVisualState(Name = "CloseProximityBottom", GroupName = "ProximityStates")]
    public class HorizontalChartDragIndicator : Control
    {
        /// <summary>
        /// The header defaults to an empty string, so the template shows no header until a caller
        /// sets one.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(HorizontalChartDragIndicator), new PropertyMetadata(string.Empty));

        public HorizontalChartDragIndicator()
        {
            // Makes the control use the default style keyed by this type, and so the template that
            // must define the states named above.
            DefaultStyleKey = typeof(HorizontalChartDragIndicator);
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The base handler runs first so inherited mouse handling is kept. Passing true lets
            // the template animate the change if it defines transitions.
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
        }
    }
}
