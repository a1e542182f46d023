/*
 * A templated WPF control that shows Text read-only and lets the user edit it in place after a
 * double-click. OnApplyTemplate looks up the editor TextBox and viewer TextBlock by name and hooks
 * the editor's focus, key and visibility events. The control moves between visual states in two
 * groups: one follows IsSelected and the other follows the private edit-mode flag. Whenever the
 * editor becomes visible it takes focus, and on focus it is loaded with Text and fully selected.
 * Return or Escape leave edit mode, and the edited text is written back to Text only in the
 * LostFocus handler, unless the last key pressed in the editor was Escape.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tellevex.Components
{
    /// <summary>
    /// These are the states the template is expected to supply; if the template lacks a state,
    /// GoToState returns false and nothing changes visually.
    /// </summary>
    [TemplateVisualState(Name = NormalState, GroupName = CommonStateGroup)]
    [TemplateVisualState(Name = SelectedState, GroupName = CommonStateGroup)]
    [TemplateVisualState(Name = EditModeState, GroupName = EditStateGroup)]
    [TemplateVisualState(Name = ViewModeNormalState, GroupName = EditStateGroup)]
    [TemplateVisualState(Name = ViewModeSelectedState, GroupName = EditStateGroup)]
    public class EditableTextBlock : Control
    {
        private const string CommonStateGroup = "CommonStateGroup";
        private const string EditStateGroup = "EditStateGroup";
        private const string NormalState = "Normal";
        private const string SelectedState = "Selected";
        private const string EditModeState = "EditMode";
        private const string ViewModeNormalState = "ViewModeNormal";
        private const string ViewModeSelectedState = "ViewModeSelected";
        /// <summary>
        /// These are the template part names looked up in OnApplyTemplate; the editor must be a
        /// TextBox and the viewer a TextBlock, or no editor events are hooked.
        /// </summary>
        private const string TextEditor = "TextEditor";
        private const string TextViewer = "TextViewer";

        /// <summary>
        /// Chooses the key filter applied in TextEditorKeyDown and the clean-up done on Return. The
        /// Handle methods return true to mark a key's KeyDown as handled, treated as rejected, and
        /// false to leave it for the TextBox.
        /// </summary>
        public enum TextFilterType
        {
            AlphaFilter,
            PositiveNumericFilter,
            NumericFilter,
            DecimalFilter,
            NoFilter
        }

        private DateTime _previousLeftClickTime = DateTime.Now;
        private readonly TimeSpan _doubleClickSpan = TimeSpan.FromSeconds(0.4);
        private TextBox _textEditor;
        private TextBlock _textViewer;
        /// <summary>
        /// Changed only through ChangeEditMode, so the edit state group stays in step with it.
        /// </summary>
        private bool _isInEditMode;
        /// <summary>
        /// Set on every key press in the editor and true only for Escape, so any later key clears
        /// it and LostFocus commits again.
        /// </summary>
        private bool _cancel;
        private Point _previousLeftClickPoint;

        /// <summary>
        /// These navigation and editing keys pass every filter, so caret movement, Backspace and
        /// Tab keep working in filtered editors.
        /// </summary>
        private static readonly List<Key> ControlKeys = new List<Key>
                                                            {
                                                                Key.Back,
                                                                Key.Capital,
                                                                Key.Down,
                                                                Key.End,
                                                                Key.Return,
                                                                Key.Escape,
                                                                Key.Home,
                                                                Key.Insert,
                                                                Key.Left,
                                                                Key.Next,
                                                                Key.Prior,
                                                                Key.Right,
                                                                Key.Tab,
                                                                Key.Up
                                                            };

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int TextMaxLength
        {
            get { return (int)GetValue(TextMaxLengthProperty); }
            set { SetValue(TextMaxLengthProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextFilterType TextFilter
        {
            get { return (TextFilterType)GetValue(TextFilterProperty); }
            set { SetValue(TextFilterProperty, value); }
        }

        /// <summary>
        /// Only IsSelected has a change callback, and it refreshes just the common state group; the
        /// edit state group is recomputed only when the edit mode changes.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TextMaxLengthProperty =
            DependencyProperty.Register("TextMaxLength", typeof(int), typeof(EditableTextBlock), new PropertyMetadata(0));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(EditableTextBlock), new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty TextFilterProperty =
            DependencyProperty.Register("TextFilter", typeof(TextFilterType), typeof(EditableTextBlock), new PropertyMetadata(TextFilterType.NoFilter));

        static EditableTextBlock()
        {
            // Sets the default style key to this type so WPF looks up the control's theme style
            // and template for it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock), new FrameworkPropertyMetadata(typeof(EditableTextBlock)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaches the handlers from the previous template's editor before replacing it, so a
            // reapplied template does not leave the old TextBox subscribed.
            if (_textEditor != null)
            {
                _textEditor.GotFocus -= TextEditorGotFocus;
                _textEditor.LostFocus -= TextEditorLostFocus;
                _textEditor.KeyDown -= TextEditorKeyDown;
                _textEditor.IsVisibleChanged -= TextEditorVisibleChanged;
            }

            _textEditor = GetTemplateChild(TextEditor) as TextBox;
            _textViewer = GetTemplateChild(TextViewer) as TextBlock;

            // If either part is missing, no handlers are hooked and no initial state is set, so
            // editing then has no focus, key or commit handling.
            if (_textEditor == null || _textViewer == null)
            {
                return;
            }

            _textEditor.GotFocus += TextEditorGotFocus;
            _textEditor.LostFocus += TextEditorLostFocus;
            _textEditor.KeyDown += TextEditorKeyDown;
            _textEditor.IsVisibleChanged += TextEditorVisibleChanged;

            ChangeCommonVisualStates();
        }

        private void ChangeCommonVisualStates()
        {
            // Selected applies only outside edit mode; for example, IsSelected true while editing
            // gives Normal.
            if (!_isInEditMode && IsSelected)
            {
                VisualStateManager.GoToState(this, SelectedState, true);
                return;
            }

            VisualStateManager.GoToState(this, NormalState, true);
        }

        /// <summary>
        /// Picks exactly one edit-group state: EditMode takes priority over selection, and
        /// otherwise IsSelected chooses between the two view states.
        /// </summary>
        private void ChangeEditVisualStates()
        {
            if (_isInEditMode)
            {
                VisualStateManager.GoToState(this, EditModeState, true);
                return;
            }

            if (!_isInEditMode && !IsSelected)
            {
                VisualStateManager.GoToState(this, ViewModeNormalState, true);
                return;
            }

            if (!_isInEditMode && IsSelected)
            {
                VisualStateManager.GoToState(this, ViewModeSelectedState, true);
            }
        }

        private void TextEditorVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focusing here lets the editor receive keys as soon as it becomes visible, which in
            // turn runs TextEditorGotFocus.
            if (_textEditor.IsVisible)
            {
                _textEditor.Focus();
            }
        }

        private void TextEditorLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // After Return, edit mode is already off, so this call does nothing and only the
            // commit below matters.
            ChangeEditMode(false);

            if (!_cancel)
            {
                // This is the only place Text is written; Return and Escape only change the mode.
                Text = ((TextBox)sender).Text;
            }
        }

        private void TextEditorGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var textbox = sender as TextBox;

            if (textbox == null)
            {
                return;
            }

            // Reloads from Text on every focus, which discards text left from an earlier cancelled
            // edit; selecting all makes typing replace the whole value.
            textbox.Text = Text;
            textbox.SelectAll();
        }

        private void TextEditorKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            var textbox = sender as TextBox;

            if (textbox == null)
            {
                return;
            }

            Key key = keyEventArgs.Key;

            // Recomputed on each key, so Escape followed by any other key before focus is lost no
            // longer cancels.
            _cancel = key == Key.Escape;

            // Blank text skips this branch, so Return falls through to the filter switch as an
            // allowed control key and edit mode stays on.
            if (key == Key.Return && !string.IsNullOrWhiteSpace(textbox.Text))
            {
                switch (TextFilter)
                {
                    case TextFilterType.PositiveNumericFilter:
                    case TextFilterType.NumericFilter:
                        var value = 0;
                        // A failed parse leaves value at 0, so non-numbers and out-of-range text
                        // also become "0". For example, "-" and "abc" give "0", while "007" parses
                        // to 7 and stays as typed.
                        int.TryParse(textbox.Text, out value);

                        if ("-".Equals(textbox.Text) || value == 0)
                        {
                            textbox.Text = "0";
                        }

                        break;
                    case TextFilterType.DecimalFilter:
                        // Only a lone point is normalised; text such as "3." is left as typed.
                        if (".".Equals(textbox.Text))
                        {
                            textbox.Text = "0";
                        }

                        break;
                }

                ChangeEditMode(false);
                return;
            }

            if (key == Key.Escape)
            {
                // _cancel is already true here, so a later LostFocus leaves Text unchanged.
                ChangeEditMode(false);
                return;
            }

            switch (TextFilter)
            {
                case TextFilterType.AlphaFilter:
                    keyEventArgs.Handled = HandleAlpha(key);
                    break;
                case TextFilterType.NumericFilter:
                    keyEventArgs.Handled = HandleNumeric(textbox, key);
                    break;
                case TextFilterType.DecimalFilter:
                    keyEventArgs.Handled = HandleDecimal(textbox, key);
                    break;
                case TextFilterType.PositiveNumericFilter:
                    keyEventArgs.Handled = HandlePositiveNumeric(key);
                    break;
                case TextFilterType.NoFilter:
                    keyEventArgs.Handled = false;
                    break;
            }
        }

        private static bool HandleDecimal(TextBox textbox, Key key)
        {
            // && binds tighter than ||. Key.Decimal is not a digit, so HandleNumeric returns true
            // for it, and the result reduces to whether a point already exists: "3" accepts it and
            // "3.1" rejects it.
            return textbox == null || HandleNumeric(textbox, key) && (key != Key.Decimal || textbox.Text.Contains("."));
        }

        private static bool HandleNumeric(TextBox textbox, Key key)
        {
            if (textbox == null)
            {
                return true;
            }

            var result = true;
            if (key == Key.Subtract)
            {
                // Subtract is kept only at the start of text with no minus yet, or when the
                // selection it replaces contains the minus. For example, with the caret at 0 in
                // "12" it is accepted, and at 2 it is rejected.
                if ((textbox.SelectionStart == 0 && !textbox.Text.Contains("-")) || textbox.SelectedText.Contains("-"))
                {
                    {
                        result = false;
                    }
                }
            }

            // Control keys and digits are always accepted; every other key, letters included, is
            // rejected.
            if (IsControlKeys(key) || IsDigit(key))
            {
                result = false;
            }

            return result;
        }

        public static bool IsDot(Key key)
        {
            return key == Key.Decimal;
        }

        private static bool IsControlKeys(Key key)
        {
            return ControlKeys.Contains(key);
        }

        private static bool IsDigit(Key key)
        {
            // Shifted top-row digit keys are not counted as digits, while keypad digits count
            // regardless of Shift.
            var isShiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            return (key >= Key.D0 && key <= Key.D9 && !isShiftPressed) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        private static bool HandlePositiveNumeric(Key key)
        {
            // Accepts only control keys and digits, so neither a minus nor a point can be typed.
            return !IsControlKeys(key) && !IsDigit(key);
        }

        private static bool HandleAlpha(Key key)
        {
            // Accepts control keys, digits, Space and the letters A to Z; punctuation and all
            // other keys are rejected.
            return !IsControlKeys(key) && !IsDigit(key) && !key.Equals(Key.Space) &&
                       !(key >= Key.A && key <= Key.Z);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // Double-click only enters edit mode; leaving it is done by Return, Escape or focus
            // loss.
            if (!_isInEditMode)
            {
                ChangeEditMode(!_isInEditMode);
            }
        }

        private void ChangeEditMode(bool editMode)
        {
            // Calls with the current mode are ignored, so visual transitions are not replayed, as
            // when LostFocus follows Return.
            if (editMode == _isInEditMode)
            {
                return;
            }
            
            _isInEditMode = editMode;
            ChangeEditVisualStates();
        }

        private static void OnIsSelectedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The callback is static, so the sender is cast back to reach this instance's state
            // logic.
            var editableTextBlock = dependencyObject as EditableTextBlock;
            if (editableTextBlock == null)
            {
                return;
            }

            editableTextBlock.ChangeCommonVisualStates();
        }
    }
}
