/*
 * An opacity control pairs a slider with a text box bound to it, and Value reads and writes the
 * slider directly. ValueChanged is raised when the left mouse button is released over the slider,
 * and when a text edit pushed through the binding changes the slider value as a whole percent.
 * Text edits are throttled through a Reactive Extensions subscription made on each Loaded. A click
 * on the slider's track jumps the value to the clicked point. Losing focus reassigns the slider
 * value so the text box shows it again.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using System.Reactive.Linq;
    using System.Reactive;

    public partial class OpacitySlider : UserControl
    {
        public OpacitySlider()
        {
            this.InitializeComponent();
            this.Loaded += this.CustomerSliderLoaded;
            this.Unloaded += this.CustomerSliderUnloaded;
        }

        public event RoutedEventHandler ValueChanged;

        public double Value
        {
            get { return this.SliderOpacity.Value; }

            set { this.SliderOpacity.Value = value; }
        }

        private void CustomerSliderLoaded(object sender, RoutedEventArgs e)
        {
            // The true argument makes these handlers run even after the slider has already marked
            // the mouse event handled.
            this.SliderOpacity.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SliderOpacity_MouseLeftButtonUp), true);
            this.SliderOpacity.AddHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SliderOpacity_MouseLeftButtonDown), true);

            // While user change the textbox getting  number, it will throw the sliding event with lots delay. 
            // Add down-sampling for rise and noise.
            Observable.FromEventPattern(this.TextBoxOpacity, "TextChanged")
                 .DistinctUntilChanged()
                 .Throttle(TimeSpan.FromMilliseconds(100))
                 .Subscribe(item =>
                 {
                     // The throttled notification comes off a timer, so the work is sent back to
                     // the control's dispatcher before it touches any control; it runs after 100
                     // ms pass with no newer TextChanged.
                     this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BindingExpression be = this.TextBoxOpacity.GetBindingExpression(TextBox.TextProperty);
                            if (be != null)
                            {
                                // Values are compared as whole percents, so moving from 0.501 to
                                // 0.504 gives 50 both times and raises nothing.
                                int oldValue = Convert.ToInt32(this.SliderOpacity.Value * 100);
                                // The caret position is saved before the binding pushes the text
                                // to the slider and is restored afterwards, so typing carries on
                                // at the same place.
                                int txtSelectionStart = this.TextBoxOpacity.SelectionStart;
                                be.UpdateSource();
                                int newValue = Convert.ToInt32(this.SliderOpacity.Value * 100);
                                this.TextBoxOpacity.Select(txtSelectionStart, 0);

                                if (oldValue != newValue)
                                {
                                    this.RaiseSettingsChangedEvent();
                                }
                            }
                        }));
                 });

            this.TextBoxOpacity.LostFocus += this.TextBoxOpacity_LostFocus;
        }

        private void CustomerSliderUnloaded(object sender, RoutedEventArgs e)
        {
            // Fresh delegates can be removed here because delegates with the same target and
            // method compare equal.
            this.SliderOpacity.RemoveHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SliderOpacity_MouseLeftButtonUp));
            this.SliderOpacity.RemoveHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SliderOpacity_MouseLeftButtonDown));
            this.TextBoxOpacity.LostFocus -= this.TextBoxOpacity_LostFocus;
        }

        /// <summary>
        /// Reporting on release gives one notification when a click or drag ends, not one for every
        /// intermediate value.
        /// </summary>
        private void SliderOpacity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.RaiseSettingsChangedEvent();
        }

        private void SliderOpacity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click whose original source is a Panel jumps; X maps linearly across the
            // panel, e.g. Minimum 0, Maximum 1, X 50 of width 200 gives 0.25.
            if (this.SliderOpacity.ActualWidth > 0 && e.OriginalSource is Panel)
            {
                var slidePanel = e.OriginalSource as Panel;
                var position = e.GetPosition(slidePanel);
                var val = this.SliderOpacity.Minimum + ((this.SliderOpacity.Maximum - this.SliderOpacity.Minimum) * position.X / slidePanel.ActualWidth);
                this.SliderOpacity.Value = val;
            }
        }

        /// <summary>
        /// Does the same push, caret restore and whole-percent comparison as the throttled
        /// subscription, but at once, for whatever raises it.
        /// </summary>
        private void TextBoxOpacity_TextChanged(object sender, TextChangedEventArgs e)
        {
            var be = this.TextBoxOpacity.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
            {
                int oldValue = Convert.ToInt32(this.SliderOpacity.Value * 100);
                int txtSelectionStart = this.TextBoxOpacity.SelectionStart;
                be.UpdateSource();
                int newValue = Convert.ToInt32(this.SliderOpacity.Value * 100);
                this.TextBoxOpacity.Select(txtSelectionStart, 0);

                if (oldValue != newValue)
                {
                    this.RaiseSettingsChangedEvent();
                }
            }
        }

        private void TextBoxOpacity_LostFocus(object sender, RoutedEventArgs e)
        {
            var tempVal = this.SliderOpacity.Value;
            // Assigning an out-of-range value first moves the slider off its current value, so
            // restoring tempVal counts as a change and the binding rewrites the text.
            this.SliderOpacity.Value = double.MinValue;    // to force updating textbox value
            this.SliderOpacity.Value = tempVal;
        }

        private void RaiseSettingsChangedEvent()
        {
            // Same local-copy pattern as in the KST settings panel, guarding against a subscriber
            // removed after the null check.
            RoutedEventHandler handler = this.ValueChanged;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }
    }
}
