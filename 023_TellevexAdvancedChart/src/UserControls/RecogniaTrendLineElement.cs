/*
 * A templated horizontal line for Recognia support, resistance and stop levels that places itself
 * on a Canvas: each change of Value is copied into Canvas.Top, so a parent Canvas lays the line
 * out at that height. Its type and commands are plain dependency properties for the template to
 * use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.UserControls
{
    /// <summary>
    /// A horizontal support, resistance or stop line across the pane. Value is the line's
    /// vertical position in pane pixels; the commands modify or delete the line.
    /// </summary>
    public class RecogniaTrendLineElement : Control
    {
        /// <summary>
        /// The default must be the double 0.0, not the int 0, or registration throws for the type
        /// mismatch. OnValueChanged runs only on a real change, so a line that stays at 0 never
        /// gets Canvas.Top set here; a Canvas then still puts it at the top.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RecogniaTrendLineElement), new PropertyMetadata(0.0, OnValueChanged));

        /// <summary>
        /// Support by default, so a line whose type is never set is treated as support.
        /// </summary>
        public static readonly DependencyProperty TrendLineTypeProperty =
            DependencyProperty.Register("TrendLineType", typeof(RecogniaTrendLineType), typeof(RecogniaTrendLineElement), new PropertyMetadata(RecogniaTrendLineType.Support));

        public static readonly DependencyProperty ModifyCommandProperty =
            DependencyProperty.Register("ModifyCommand", typeof(ICommand), typeof(RecogniaTrendLineElement), new PropertyMetadata(null));

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register("DeleteCommand", typeof(ICommand), typeof(RecogniaTrendLineElement), new PropertyMetadata(null));

        static RecogniaTrendLineElement()
        {
            // Gives the line its own default style, with its own template, rather than the plain
            // Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaTrendLineElement), new FrameworkPropertyMetadata(typeof(RecogniaTrendLineElement)));
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public RecogniaTrendLineType TrendLineType
        {
            get { return (RecogniaTrendLineType)GetValue(TrendLineTypeProperty); }
            set { SetValue(TrendLineTypeProperty, value); }
        }

        public ICommand ModifyCommand
        {
            get { return (ICommand)GetValue(ModifyCommandProperty); }
            set { SetValue(ModifyCommandProperty, value); }
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        /// <summary>
        /// The line sits at Value on the pane's canvas.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Canvas.Top is an attached property set on the line itself, so only a Canvas parent
            // reads it; in any other panel it has no effect. For example, Value 120.5 sets
            // Canvas.Top to 120.5, putting the line's top edge 120.5 pixels below the canvas top.
            d.SetValue(Canvas.TopProperty, (double)e.NewValue);
        }
    }
}
