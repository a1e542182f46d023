// Stand-in for the outside library Telerik RadControls for WPF: the numeric up-down box and its text box.
namespace Telerik.Windows.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Spinner holding a nullable number between Minimum and Maximum. The number is edited as text in
    /// its PickerTextBox (committed on Enter or when focus leaves, stepped by one with the arrow keys);
    /// an empty box means no value and shows NullValue. IsInteger and NumberDecimalDigits round the
    /// value and set how it is written. Each change of Value raises ValueChanged.
    /// </summary>
    public class RadNumericUpDown : Control
    {
        private const string TextBoxPartName = "PART_TextBox";

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RadNumericUpDown),
                new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RadNumericUpDown),
                new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IsIntegerProperty =
            DependencyProperty.Register("IsInteger", typeof(bool), typeof(RadNumericUpDown),
                new PropertyMetadata(false, OnRangeChanged));

        public static readonly DependencyProperty NumberDecimalDigitsProperty =
            DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(RadNumericUpDown),
                new PropertyMetadata(2, OnRangeChanged));

        public static readonly DependencyProperty NullValueProperty =
            DependencyProperty.Register("NullValue", typeof(string), typeof(RadNumericUpDown),
                new PropertyMetadata(string.Empty, OnFormatChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(EventHandler<RadRangeBaseValueChangedEventArgs>), typeof(RadNumericUpDown));

        private PickerTextBox _textBox;

        static RadNumericUpDown()
        {
            var textBox = new FrameworkElementFactory(typeof(PickerTextBox), TextBoxPartName);
            // This stub's template holds only the text box, so it has no increase or decrease
            // buttons and values are stepped by the arrow keys alone; Telerik's RadNumericUpDown
            // template also carries the two repeat buttons.
            var template = new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = textBox };
            template.Seal();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(typeof(RadNumericUpDown)));
            TemplateProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(template));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }

        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        public string NullValue
        {
            get { return (string)GetValue(NullValueProperty); }
            set { SetValue(NullValueProperty, value); }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_textBox != null)
            {
                _textBox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
                _textBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
            }

            base.OnApplyTemplate();
            _textBox = GetTemplateChild(TextBoxPartName) as PickerTextBox;
            if (_textBox != null)
            {
                _textBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
                _textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
                ShowValue();
            }
        }

        private int Digits
        {
            get { return IsInteger ? 0 : Math.Max(0, Math.Min(15, NumberDecimalDigits)); }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (RadNumericUpDown)d;
            var value = (double?)baseValue;
            if (!value.HasValue || double.IsNaN(value.Value))
            {
                return value;
            }

            double number = Math.Round(value.Value, box.Digits, MidpointRounding.AwayFromZero);
            number = Math.Max(box.Minimum, Math.Min(box.Maximum, number));
            return number;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadNumericUpDown)d;
            box.ShowValue();
            box.RaiseEvent(new RadRangeBaseValueChangedEventArgs(ValueChangedEvent, box));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadNumericUpDown)d;
            box.CoerceValue(ValueProperty);
            box.ShowValue();
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadNumericUpDown)d).ShowValue();
        }

        private void ShowValue()
        {
            if (_textBox == null)
            {
                return;
            }

            double? value = Value;
            _textBox.Text = value.HasValue
                ? value.Value.ToString("F" + Digits.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture)
                : NullValue;
        }

        private void CommitText()
        {
            string text = _textBox.Text == null ? string.Empty : _textBox.Text.Trim();
            double number;
            if (text.Length == 0 || text == NullValue)
            {
                Value = null;
            }
            else if (double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out number))
            {
                Value = number;
            }

            // A text that is no number is dropped: the box shows the value it had.
            ShowValue();
        }

        private void Step(double change)
        {
            CommitText();
            double current = Value ?? Math.Max(Minimum, Math.Min(Maximum, 0d));
            Value = current + change;
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    CommitText();
                    break;
                case Key.Up:
                    // This stub always steps by 1 and has no SmallChange property; Telerik's
                    // control steps by its SmallChange.
                    Step(1d);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(-1d);
                    e.Handled = true;
                    break;
            }
        }
    }

    /// <summary>The text box inside the pickers (RadNumericUpDown).</summary>
    public class PickerTextBox : TextBox
    {
    }

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// In this stub the arguments carry no OldValue or NewValue, which Telerik's value-changed
        /// arguments give.
        /// </summary>
        public RadRangeBaseValueChangedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
