/*
 * Restricts a WPF TextBox to numeric entry, keeps the last accepted text in NumericTextString, and
 * reformats the value as focus enters and leaves. The key handlers build the text a keystroke
 * would produce by splicing the key's character into NumericTextString at the selection.
 * ValidateNumericInput then accepts that text and stores it, or rejects it, in which case the key
 * is swallowed and the old text is put back. TextChanged repeats the check on any text that
 * reaches the box, so programmatic text is held to the same rules. On focus the text is shown as a
 * bare invariant number. On focus loss it is checked against Minimum, formatted with group
 * separators and Prepend/Append, and pushed to the Text binding, and an empty box shows WaterMark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class NumericTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Step added or subtracted by the Up and Down arrows; UpDownKeyHandler first rounds it to
        /// two decimals, so a delta below 0.005 becomes zero.
        /// </summary>
        public static readonly DependencyProperty ArrowDeltaProperty 
            = DependencyProperty.Register("ArrowDelta", typeof(double), typeof(NumericTextBoxBehavior), 
                new PropertyMetadata(DEFAULT_ARROW_DELTA));

        /// <summary>
        /// Most decimal places accepted while typing (default 4); a value of 0 also makes the
        /// KeyDown handler reject any '.' keystroke.
        /// </summary>
        public static readonly DependencyProperty DecimalsProperty 
            = DependencyProperty.Register("Decimals", typeof(Int32), typeof(NumericTextBoxBehavior),
                new PropertyMetadata(MAX_DECIMAL_PLACES));

        /// <summary>
        /// Starting value for the arrow keys when nothing is stored: with the default 0 and delta
        /// 0.01, Up on an empty box gives 0.01.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty 
            = DependencyProperty.Register("DefaultValue", typeof(double), typeof(NumericTextBoxBehavior), 
                new PropertyMetadata(DEFAULT_DEFAULT_VALUE));

        
        const int MAX_DECIMAL_PLACES = 4;
        /// <summary>
        /// Default for Digits, the most characters allowed before the decimal point; a leading
        /// minus sign counts toward it, commas do not.
        /// </summary>
        const int MAX_DIGITS = 9;
        const int MAX_PRICE_LEN = 17;
        const double DEFAULT_ARROW_DELTA = 0.01;
        const int SL_KEY_PERIOD = 190;
        const int MAC_SL_KEY_PERIOD = 47;
        const int SL_KEY_MINUS = 189;
        const int SL_KEY_COMMA = 188;

        /// <summary>
        /// When editing has ended the TextBox should be set to this value if empty
        /// </summary>
        const double DEFAULT_DEFAULT_VALUE = 0d;

        /// <summary>
        /// Last key seen by KeyDown; while it still holds a Shift key, the next key is consumed.
        /// GotFocus resets it to Key.A, which has no such effect.
        /// </summary>
        private Key lastKey = Key.A;

        /// <summary>
        /// Set when Shift goes down in KeyDown and cleared when Shift comes up in PreviewKeyUp;
        /// while it is set, every key is consumed, so shifted characters never reach the text.
        /// </summary>
        bool prevKeyIsShift;
        private bool _isPricePadding;
        private bool _allowMloNegative;
        private bool _disableSelectAll;

        /// <summary>
        /// Last text that passed validation, which the handlers write back whenever a change is
        /// rejected; it may also hold a lone "." or "-" typed as the start of a number.
        /// </summary>
        private string _numericTextString;
        /// <summary>
        /// A value of -1 turns the upper check in CheckAboveMax off.
        /// </summary>
        private double _maximum = double.MaxValue;
        /// <summary>
        /// The default of 0.01 makes LostFocus discard zero. Any minimum of zero or more also
        /// rejects a '-' keystroke, while -1 turns the lower check off and, being negative, lets
        /// '-' through.
        /// </summary>
        private double _minimum = 0.01d;

        /// <summary>
        /// When false, Return leaves KeyDown unhandled before any validation runs.
        /// </summary>
        private bool _handleEnter = true;



        private int _digits = MAX_DIGITS;

        private string _waterMark = "";

        private string _prepend = "";
        private string _append = "";

        /// <summary>
        /// Set in GotFocus and cleared only at the end of LostFocus's formatting path; while it is
        /// true, TextChanged does not put the watermark into an emptied box.
        /// </summary>
        private bool _isFocused = false;


        /// <summary>
        /// Maximum, Minimum and the other plain CLR properties here are not dependency properties,
        /// so XAML can give them literal values but cannot bind them; ArrowDelta, Decimals and
        /// DefaultValue can be bound.
        /// </summary>
        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        /// <summary>
        /// When set, FormatNumeric pads a value with fewer than three decimals to exactly two.
        /// </summary>
        public bool IsPricePadding
        {
            get { return _isPricePadding; }
            set { _isPricePadding = value; }
        }

        public bool HandleEnter
        {
            get { return _handleEnter; }
            set { _handleEnter = value; }
        }

        public bool DisableSelectAll
        {
            get { return _disableSelectAll; }
            set { _disableSelectAll = value; }
        }

        /// <summary>
        /// When set, LostFocus strips leading minus signs from the displayed text after the binding
        /// source has already been updated.
        /// </summary>
        public bool AllowMloNegative
        {
            get { return _allowMloNegative; }
            set { _allowMloNegative = value; }
        }


        public int Digits
        {
            get { return _digits; }
            set { _digits = value; }
        }

        public double ArrowDelta
        {
            get { return (double)GetValue(ArrowDeltaProperty); }
            set { SetValue(ArrowDeltaProperty, value); }
        }

        public Int32 Decimals
        {
            get { return (Int32)GetValue(DecimalsProperty); }
            set { SetValue(DecimalsProperty, value); }
        }

        public string NumericTextString
        {
            get { return _numericTextString; }
            set { _numericTextString = value; }
        }

        /// <summary>
        /// Shown in an empty, unfocused box and told apart from user text only by exact string
        /// equality.
        /// </summary>
        public string WaterMark
        {
            get { return _waterMark; }
            set { _waterMark = value; }
        }

        /// <summary>
        /// Added in front of the formatted value on focus loss and cut off by length in GotFocus;
        /// with Prepend "$", 1,234.50 displays as $1,234.50.
        /// </summary>
        public string Prepend
        {
            get { return _prepend; }
            set { _prepend = value; }
        }

        public string Append
        {
            get { return _append; }
            set { _append = value; }
        }

        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// The handlers registered here are the ones OnDetaching removes. For Space and the arrow
        /// keys, PreviewKeyDown runs first and marks the event handled, so the KeyDown handler,
        /// registered without handledEventsToo, never sees them.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;

            AssociatedObject.GotFocus += OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;

            AssociatedObject.TextChanged += OnAssociatedObjectTextChanged;

            AssociatedObject.PreviewKeyDown += OnAssociatedObjectPreviewKeyDown;
            AssociatedObject.PreviewKeyUp += OnAssociatedObjectPreviewKeyUp;

            AssociatedObject.PreviewMouseLeftButtonDown += OnAssociatedObjectPreviewMouseLeftButtonDown;

        }


        /// <summary>
        /// Accepted text is stored and written back unchanged, and rejected text is replaced by the
        /// last accepted string. When nothing is stored, the box is cleared unless it shows the
        /// watermark.
        /// </summary>
        private void OnAssociatedObjectTextChanged(object sender, RoutedEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;
            if(!string.IsNullOrWhiteSpace(txtBx.Text))
            {
                ValidateNumericInput(txtBx.Text);
                if(!string.IsNullOrWhiteSpace(NumericTextString))
                {
                    txtBx.Text = NumericTextString;
                }
                else
                {
                    // This keeps the watermark from being erased, since the watermark never parses
                    // as a number.
                    if(!txtBx.Text.Equals(WaterMark))
                    {
                        txtBx.Text = "";
                    }
                }
                return;
            }

            // An emptied box forgets the stored value, so the next keystroke's splice starts from
            // nothing.
            NumericTextString = string.Empty;
            // While the box is focused, an emptied box stays empty so the user can type.
            if(!_isFocused)
            {
                if(!string.IsNullOrWhiteSpace(WaterMark))
                {
                    txtBx.Text = WaterMark;
                }
            }
        }

        /// <summary>
        /// On a click into an unfocused box, this focuses the box and marks the click handled, so
        /// the caret is not placed at the click point and GotFocus's select-all remains.
        /// </summary>
        private void OnAssociatedObjectPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DisableSelectAll)
            {
                return;
            }

            // The click may land on a template part inside the TextBox, so the loop walks up the
            // visual tree to the TextBox; a source that is not a UIElement gives null, and the
            // click is left alone.
            DependencyObject dependencyObject = e.OriginalSource as UIElement;

            while (dependencyObject != null && !(dependencyObject is TextBox))
            {
                dependencyObject = System.Windows.Media.VisualTreeHelper.GetParent(dependencyObject);
            }

            if (dependencyObject != null)
            {
                TextBox txtBox = (TextBox)dependencyObject;
                if (!txtBox.IsKeyboardFocusWithin)
                {
                    txtBox.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs before KeyDown. Space is swallowed outright, Delete and Backspace record the text
        /// before the deletion, and the arrows change the value, with UpDownKeyHandler marking them
        /// handled.
        /// </summary>
        private void OnAssociatedObjectPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;

                return;
            }

            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                TextBox txtBx = (TextBox)sender;
                NumericTextString = txtBx.Text;

                return;
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                UpDownKeyHandler(sender, e);
            }
        }

        /// <summary>
        /// By key-up the text already reflects a Delete or Backspace, so storing it here keeps
        /// NumericTextString in step with the box; releasing Shift clears the flag that KeyDown
        /// uses to swallow keys.
        /// </summary>
        private void OnAssociatedObjectPreviewKeyUp(object sender, KeyEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;

            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                NumericTextString = txtBx.Text;

                return;
            }

            bool isShiftKey = (e.Key == Key.LeftShift || e.Key == Key.RightShift);

            if (prevKeyIsShift)
            {
                if (isShiftKey)
                {
                    prevKeyIsShift = false;
                }
            }
        }

        /// <summary>
        /// Decides for each key whether the TextBox may insert it. The text the key would produce
        /// is validated before insertion; a rejected key is marked handled and the last accepted
        /// text is put back.
        /// </summary>
        private void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;

            // This is null when Text has no binding; the Return branches below check for that
            // before pushing the value.
            var bindingExpression = txtBx.GetBindingExpression(TextBox.TextProperty);

            if (e.Key == Key.Tab)
            {
                return;
            }

            if ((e.Key == Key.Return) || (e.Key == Key.Return))
            {
                if (!_handleEnter)
                {
                    e.Handled = false;

                    return;
                }
            }

            bool isShiftKey = (e.Key == Key.LeftShift || e.Key == Key.RightShift);
            if (!prevKeyIsShift)
            {
                if (isShiftKey)
                {
                    prevKeyIsShift = isShiftKey;
                }
            }

            // Catches a key pressed while Shift is held, or the first key after Shift while
            // lastKey still records Shift, and consumes it.
            if (lastKey == Key.LeftShift || lastKey == Key.RightShift || prevKeyIsShift)
            {
                lastKey = e.Key;
                e.Handled = true;

                return;
            }

            lastKey = e.Key;

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                UpDownKeyHandler(sender, e);

                return;
            }

            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                NumericTextString = txtBx.Text;

                return;
            }

            // The text the key would produce is built from the stored string, not from the box,
            // with the selection replaced by the key's character. For example, stored "12.5" with
            // the caret at 2 and nothing selected gives "123.5" when 3 is pressed.
            string curString = NumericTextString;
            string newString = string.Empty;

            // This will return the "char" associated with a key
            string sChar = GetCharFromKey(e);

            // If the selection reaches past the end of the stored string, the key's character
            // alone becomes the new text.
            if (!string.IsNullOrWhiteSpace(curString) && (curString.Length >= txtBx.SelectionStart + txtBx.SelectionLength))
            {
                newString = curString.Remove(txtBx.SelectionStart, txtBx.SelectionLength).Insert(txtBx.SelectionStart, sChar);
            }
            else
            {
                newString = sChar;
            }

            // Rejects a decimal point when Decimals is 0, and a minus sign whenever Minimum is
            // zero or more.
            if ((Decimals == 0 && newString.Contains('.')) ||
                ((Minimum >= 0) && newString.Contains('-')))
            {
                txtBx.Text = NumericTextString;

                e.Handled = true;

                if (bindingExpression != null)
                {
                    if ((e.Key == Key.Return) || (e.Key == Key.Return))
                    {
                        bindingExpression.UpdateSource();
                    }
                }

                return;
            }

            // A lone "." or "-" does not parse but is allowed as the start of a number; it is
            // stored so the next key splices onto it, and the TextBox inserts the character
            // itself.
            if (string.Equals(newString, ".") ||
                string.Equals(newString, "-"))
            {
                NumericTextString = newString;
                e.Handled = false;

                return;
            }

            if (string.Equals(newString, " "))
            {
                NumericTextString = newString;
                e.Handled = true;

                return;
            }

            // True means rejected, so the key is swallowed; on acceptance ValidateNumericInput has
            // already stored the new text and the TextBox inserts the key normally.
            e.Handled = ValidateNumericInput(newString);

            // Every key outside GetCharFromKey's map, Return included, becomes "x", which never
            // parses, so it ends in this branch or the one above; both push the text to the source
            // when the key is Return.
            if (e.Handled)
            {
                txtBx.Text = NumericTextString;

                if (bindingExpression != null)
                {
                    if ((e.Key == Key.Return) ||
                        (e.Key == Key.Return))
                    {
                        bindingExpression.UpdateSource();
                    }
                }

                return;
            }

            if ((e.Key == Key.Return) ||
                (e.Key == Key.Return))
            {
                txtBx.SelectAll();
            }

            e.Handled = false;
        }

        /// <summary>
        /// Returns true to reject and false to accept, and stores an accepted string in
        /// NumericTextString. Text is rejected if it does not parse in the invariant culture, if
        /// its integer part is longer than Digits, if its fraction is longer than Decimals, or if
        /// it exceeds Maximum. For example, "1,234.567" counts 4 integer and 3 decimal characters
        /// and passes with the defaults, while "12345.67891" fails on 5 decimals.
        /// </summary>
        private bool ValidateNumericInput(string newValStr)
        {
            double dblNewVal;
            bool isNumeric =
                double.TryParse(
                    newValStr,
                    System.Globalization.NumberStyles.AllowThousands | 
                    System.Globalization.NumberStyles.AllowExponent |
                    System.Globalization.NumberStyles.AllowDecimalPoint |
                    System.Globalization.NumberStyles.AllowLeadingSign |
                    System.Globalization.NumberStyles.AllowLeadingWhite |
                    System.Globalization.NumberStyles.AllowTrailingWhite,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out dblNewVal);

            if (!isNumeric)
            {
                return true;
            }

            int decCt = 0;
            // The count is of characters, so a sign counts as a digit: "-123" counts 4.
            int intDigitCt = 0;

            // eliminate commas before calculating the digits ....
            string strippedValStr = newValStr.Replace(",", "");

            if (strippedValStr.Contains('.'))
            {
                decCt = strippedValStr.Split('.')[1].Length;
                intDigitCt = strippedValStr.Split('.')[0].Length;
            }
            else
            {
                intDigitCt = strippedValStr.Length;
            }

            if ((intDigitCt > Digits) || (decCt > Decimals))
            {
                return true;
            }

            // CheckAboveMax parses with Float plus AllowThousands, the same styles as the TryParse
            // above, so it cannot throw on text that got this far.
            if(CheckAboveMax(newValStr))
            {
                return true;
            }

            NumericTextString = newValStr;
            return false;
        }

        /// <summary>
        /// Shows the value as a bare invariant number ready for editing, with all of it selected.
        /// </summary>
        private void OnAssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            // This is set before any change to Text below, so the TextChanged handler does not put
            // the watermark back into the box it empties.
            _isFocused = true;
            TextBox txtBox = (TextBox)sender;
            // Clears Shift state left from an earlier edit, so the first key typed here is not
            // swallowed.
            prevKeyIsShift = false;
            lastKey = Key.A;

            if (!string.IsNullOrWhiteSpace(WaterMark))
            {
                if(string.Equals(txtBox.Text, WaterMark))
                {
                    txtBox.Text = string.Empty;

                    return;
                }
            }

            NumericTextString = txtBox.Text;

            // Start here: Prepare the text for showing up in the focused state ...
            string numericTentative = NumericTextString;

            int decCt = 0;
            if (NumericTextString.Contains('.'))
            {
                decCt = NumericTextString.Split('.')[1].Length;
            }

            if (decCt < 3)
            {
                numericTentative = NumericTextString = txtBox.Text;
            }

            // Prepend and Append are cut off by length, so with Prepend "$" the text "$1,234.50"
            // becomes "1,234.50".
            numericTentative = StripAppendPrend(numericTentative);

            if (!string.IsNullOrWhiteSpace(numericTentative))
            {
                // The MinValue start is overwritten, because TryParse stores 0 when it fails. A
                // parsed "1,234.50" is shown as "1234.5", without the separator or trailing zero.
                double dblNumericVal = double.MinValue;
                double.TryParse(
                    numericTentative,
                    System.Globalization.NumberStyles.AllowThousands |
                    System.Globalization.NumberStyles.AllowExponent |
                    System.Globalization.NumberStyles.AllowDecimalPoint |
                    System.Globalization.NumberStyles.AllowLeadingSign |
                    System.Globalization.NumberStyles.AllowLeadingWhite |
                    System.Globalization.NumberStyles.AllowTrailingWhite,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out dblNumericVal);

                // Uses the invariant culture, like the parse above, so "1.5" is shown in every
                // culture.
                NumericTextString = dblNumericVal.ToString(CultureInfo.InvariantCulture);
            }

            txtBox.Text = NumericTextString;
            txtBox.SelectAll();

            // With all the text selected, the next keystroke's splice in KeyDown replaces the
            // whole stored string.
            txtBox.Focus();
            txtBox.SelectionLength = txtBox.Text.Length;

            e.Handled = true;
        }

        /// <summary>
        /// Validates and formats the value, pushes the text to the binding source, and shows the
        /// watermark when nothing valid remains.
        /// </summary>
        private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;

            var bindingExpression = txtBox.GetBindingExpression(TextBox.TextProperty);

            if(string.IsNullOrEmpty(txtBox.Text))
            {
                if(!string.IsNullOrWhiteSpace(WaterMark))
                {
                    // The source is updated before the watermark is written, so it receives the
                    // empty text, not the watermark.
                    bindingExpression.UpdateSource();
                    txtBox.Text = WaterMark;
                }
                else
                {
                    txtBox.Text = string.Empty;
                    bindingExpression.UpdateSource();
                }

                return;
            }

            // An unfocused box that already shows the watermark is left as is.
            if(string.Equals(txtBox.Text, WaterMark))
            {
                return;
            }

            int decCt = 0;
            if (NumericTextString.Contains('.'))
            {
                decCt = NumericTextString.Split('.')[1].Length;
            }

            // The stored string is refreshed from the box only when it has fewer than three
            // decimals; for example, a stored "1.2345" is kept.
            if (decCt < 3)
            {
                NumericTextString = txtBox.Text;
            }

            if(!string.IsNullOrEmpty(NumericTextString))
            {
                double dblValue;
                double.TryParse(NumericTextString,
                    System.Globalization.NumberStyles.AllowThousands |
                    System.Globalization.NumberStyles.AllowExponent |
                    System.Globalization.NumberStyles.AllowDecimalPoint |
                    System.Globalization.NumberStyles.AllowLeadingSign |
                    System.Globalization.NumberStyles.AllowLeadingWhite |
                    System.Globalization.NumberStyles.AllowTrailingWhite,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out dblValue);

                // A failed parse leaves 0, which is below the default Minimum of 0.01, so text
                // such as a lone "." is discarded here.
                if(CheckBelowMin(dblValue))
                {
                    NumericTextString = string.Empty;
                }
                else
                {
                    // For example, "1234.5" becomes "1,234.50" with IsPricePadding and "1,234.5"
                    // without, and then gains Prepend and Append.
                    NumericTextString = FormatNumeric(NumericTextString);
                    NumericTextString = Prepend + NumericTextString + Append;
                }
            }

            // Cleared text goes to the source as empty before any watermark is shown.
            if (string.IsNullOrEmpty(NumericTextString))
            {
                txtBox.Text = string.Empty;
                bindingExpression.UpdateSource();

                if (!string.IsNullOrWhiteSpace(WaterMark))
                {
                    txtBox.Text = WaterMark;
                }

                return;
            }

            // Pushes the box's current Text, which is still the text as typed, because the
            // formatted string is written to the box only afterwards.
            bindingExpression.UpdateSource();

            if (AllowMloNegative)
            {
                NumericTextString = NumericTextString.TrimStart('-');
            }

            // NumericTextString is set before Text, so the TextChanged this triggers writes back
            // the same string. With Prepend or Append the text does not parse, and the handler
            // keeps it because it equals the stored string.
            txtBox.Text = NumericTextString;
            txtBox.SelectionLength = 0;
            txtBox.SelectionStart = txtBox.Text.Length;

            _isFocused = false;
        }

        /// <summary>
        /// The TextChanged fired by setting the watermark leaves it alone because it matches
        /// WaterMark; the stored value then becomes empty rather than null.
        /// </summary>
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(AssociatedObject.Text))
            {
                if (!string.IsNullOrEmpty(WaterMark))
                {
                    AssociatedObject.Text = WaterMark;
                    NumericTextString = string.Empty;
                }
            }
        }

        /// <summary>
        /// Adds or subtracts the rounded ArrowDelta from the stored value and shows the result, or
        /// puts the old text back if the result would pass Maximum or fall below Minimum. For
        /// example, stored "1.5" with ArrowDelta 0.25 gives 1.75 on Up, while stored "0.01" with
        /// the default Minimum gives 0 on Down and is refused.
        /// </summary>
        private void UpDownKeyHandler(object sender, KeyEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;

            double testDelta = Math.Round(ArrowDelta, 2);
            if (e.Key == Key.Down)
            {
                testDelta = -1 * Math.Round(ArrowDelta, 2);
            }

            double testVal;
            if (string.IsNullOrWhiteSpace(NumericTextString))
            {
                testVal = DefaultValue;
            }
            else
            {
                // A stored "." or "-" counts as 0, because TryParse writes 0 when it fails.
                double.TryParse(NumericTextString,
                    System.Globalization.NumberStyles.AllowThousands |
                    System.Globalization.NumberStyles.AllowExponent |
                    System.Globalization.NumberStyles.AllowDecimalPoint |
                    System.Globalization.NumberStyles.AllowLeadingSign |
                    System.Globalization.NumberStyles.AllowLeadingWhite |
                    System.Globalization.NumberStyles.AllowTrailingWhite,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out testVal);
            }

            testVal += testDelta;

            // Need to update the "textbox" Text value as well ....
            if (CheckAboveMax(testVal.ToString(CultureInfo.InvariantCulture)) || CheckBelowMin(testVal))
            {
                txtBx.Text = NumericTextString;
            }
            else
            {
                NumericTextString = testVal.ToString(CultureInfo.InvariantCulture);
                txtBx.Text = NumericTextString;
            }

            // Marking the key handled stops it from reaching the KeyDown handler.
            e.Handled = true;
        }

        /// <summary>
        /// Removes Prepend's length from the front and Append's length from the end, going by
        /// length alone; text no longer than both combined is returned unchanged. For example, with
        /// Prepend "$" and Append " USD", "$12 USD" gives "12".
        /// </summary>
        private string StripAppendPrend(string quantityStr)
        {
            if (!(string.IsNullOrEmpty(Prepend) && string.IsNullOrEmpty(Append)))
            {
                int prependLen = Prepend.Length;
                int appendLen = Append.Length;
                int lenDif = quantityStr.Length - appendLen - prependLen;
                if (lenDif > 0)
                {
                    quantityStr = quantityStr.Substring(prependLen, lenDif);
                }
            }

            return quantityStr;
        }

        /// <summary>
        /// Maximum -1 turns the check off. double.Parse uses the invariant culture and throws on text
        /// it cannot parse.
        /// </summary>
        private bool CheckAboveMax(string val)
        {
            bool isTrue = false;

            // electing to disallow maximums by simply passing -1 as the vlaue for Maximum
            if (Maximum != -1)
            {
                double valDouble = double.Parse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
                if (valDouble > Maximum)
                {
                    isTrue = true;
                }
            }

            return isTrue;
        }

        /// <summary>
        /// Minimum -1 turns the check off; any other value rejects only numbers strictly below it,
        /// so the minimum itself is allowed.
        /// </summary>
        private bool CheckBelowMin(double cVal)
        {
            bool isTrue = false;

            // electing to disallow minimums by simply passing -1 as the vlaue for Minimum
            if (Minimum != -1)
            {
                if (cVal < Minimum)
                {
                    isTrue = true;
                }
            }

            return isTrue;
        }

        /// <summary>
        /// Maps digit, numpad, period, comma and minus keys to the character they insert; any other
        /// key becomes "x", which never parses and so is always rejected.
        /// </summary>
        private string GetCharFromKey(KeyEventArgs e)
        {
            string chr = "";
                
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    chr = "0";
                    break;
                case Key.D1:
                case Key.NumPad1:
                    chr = "1";
                    break;
                case Key.D2:
                case Key.NumPad2:
                    chr = "2";
                    break;
                case Key.D3:
                case Key.NumPad3:
                    chr = "3";
                    break;
                case Key.D4:
                case Key.NumPad4:
                    chr = "4";
                    break;
                case Key.D5:
                case Key.NumPad5:
                    chr = "5";
                    break;
                case Key.D6:
                case Key.NumPad6:
                    chr = "6";
                    break;
                case Key.D7:
                case Key.NumPad7:
                    chr = "7";
                    break;
                case Key.D8:
                case Key.NumPad8:
                    chr = "8";
                    break;
                case Key.D9:
                case Key.NumPad9:
                    chr = "9";
                    break;
                case Key.Decimal:
                    chr = ".";
                    break;
                case Key.Subtract:
                    chr = "-";
                    break;
                case Key.OemPeriod:
                    chr = ".";
                    break;
                case Key.OemComma:
                    chr = ",";
                    break;
                case Key.OemMinus:
                    chr = "-";
                    break;
                default:
                    chr = "x";
                    break;
            }

            return chr;
        }

        /// <summary>
        /// Formats as currency in the current culture's layout, with invariant separators and the '$'
        /// removed; negatives show in parentheses. E.g. "-5" with IsPricePadding gives "(5.00)".
        /// </summary>
        private String FormatNumeric(String value)
        {
            var sVal = value;
           
            if (sVal.Equals(0))
            {
                value = "";
            }
            else
            {
                // Set so that NumberFormatInfo automatically adds parentheses in a negative number instead of adding a minus sign...
                // 1 = "(n)" represents a negative number
                string cultureName = Thread.CurrentThread.CurrentCulture.ToString();
                // A CultureInfo built from a name is not read-only, so its NumberFormat can be
                // changed here without touching the thread's culture.
                NumberFormatInfo formatInfo = new CultureInfo(cultureName).NumberFormat;
                // Pattern 1 puts the minus sign before the symbol, as in -$5.00, so once the '$'
                // is removed the text reads -5.00.
                formatInfo.CurrencyNegativePattern = 1;
                formatInfo.NumberDecimalDigits = Decimals;
                formatInfo.CurrencyDecimalDigits = Decimals;
                formatInfo.CurrencySymbol = "$";
                formatInfo.CurrencyDecimalSeparator = ".";
                formatInfo.CurrencyGroupSeparator = ",";
                Double d_value;
                if (Double.TryParse(sVal, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d_value))
                {
                    // Counts the decimals the input was written with; "1234.5" gives one.
                    int index = sVal.IndexOf('.');
                    string digits = "";
                    if (index >= 0)
                    {
                        index++;
                        digits = sVal.Substring(index, sVal.Length - index);
                    }

                    // With IsPricePadding set, pad to 2 decimals unless the input has more;
                    // otherwise keep the number of decimals of the input

                    if (digits.Length > 2 || !IsPricePadding)
                    {
                        formatInfo.CurrencyDecimalDigits = digits.Length;
                        formatInfo.NumberDecimalDigits = digits.Length;
                    }
                    else if (IsPricePadding)
                    {
                        formatInfo.CurrencyDecimalDigits = 2;
                        formatInfo.NumberDecimalDigits = 2;
                    }

                    // For example, -1234.5 with IsPricePadding gives "-$1,234.50" here and
                    // "-1,234.50" once the '$' is removed.
                    string currencyText = d_value.ToString("C", formatInfo);
                    int symbolIndex = currencyText.IndexOf('$');
                    value = symbolIndex >= 0 ? currencyText.Remove(symbolIndex, 1) : currencyText;
                }
            }

            return value;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnAssociatedObjectKeyDown;

            AssociatedObject.GotFocus -= OnAssociatedObjectGotFocus;
            AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;

            AssociatedObject.TextChanged -= OnAssociatedObjectTextChanged;

            AssociatedObject.PreviewKeyDown -= OnAssociatedObjectPreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= OnAssociatedObjectPreviewKeyUp;

            AssociatedObject.PreviewMouseLeftButtonDown -= OnAssociatedObjectPreviewMouseLeftButtonDown;
        }
    }
}
