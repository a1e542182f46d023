/*
 * Shows a modal prompt for a single line of text and checks it through IDataErrorInfo before the
 * dialog may close. The Text setter does all the checking. It rejects blank input or any of the
 * caller's forbidden characters, and records the result both in a per-property message map and in
 * a summary string. OK and Enter both call StartClosing, which makes the text box binding write
 * into Text. StartClosing then refocuses the box if the summary string is not blank, or else hands
 * the window to the closing action, falling back to a true dialog result.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.Windows.Input;
using System.Text;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Generic Modal Window with a text input box
    /// </summary>
    public partial class ATInputWindow : ATModalWindow, IDataErrorInfo
    {
        #region Variables
        private string _text;
        private Action<ATInputWindow> _closingAction;
        /// <summary>
        /// Characters the input may not contain; null or empty turns the character check off.
        /// </summary>
        private char[] _invalidChars;
        private string _invalidCharsMessage;

        /// <summary>
        /// Per-property messages served by the indexer; only the "Text" key is ever written, and an
        /// empty string there means no error.
        /// </summary>
        Dictionary<string, string> _errorDetails = new Dictionary<string, string>();
        /// <summary>
        /// Summary error; any non-whitespace value makes StartClosing keep the window open.
        /// </summary>
        private string _errorString = string.Empty;
        #endregion

        public ATInputWindow(string titleText, string prepopulatedText, MessageButtonType buttonType, char[] invalidChars = null, Action<ATInputWindow> closingAction = null)
        {
            InitializeComponent();

            Logger = ClassFactory.CreateInstance<ILog>();

            // Place a the data context on the root of the xml, all subref bindings will reference this dc
            this.DataContext = this;

            Text = prepopulatedText;
            // This runs after the assignment, so the window opens with no error recorded even for
            // a blank prepopulated value; checking takes effect once the binding writes Text back.
            ClearTextError();
            this.Title = titleText;
            _closingAction = closingAction;
            _invalidChars = invalidChars;
            _invalidCharsMessage = GetInvalidCharMessage(invalidChars);
            // Only OkCancel and SaveCancel are accepted; any other value is replaced by OkCancel
            // and logged.
            if (buttonType == MessageButtonType.OkCancel || buttonType == MessageButtonType.SaveCancel)
            {
                ButtonType = buttonType;
            }
            else
            {
                ButtonType = MessageButtonType.OkCancel;
                Logger.Error("Invalid MessageButtonType for ATInputWindow");
            }

            InputTextBox.Loaded += OnInputTextBoxLoaded;
        }

        #region Properties
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;               
                // Whitespace-only input counts as blank, so "   " gets "Enter a name".
                if (string.IsNullOrWhiteSpace(_text))
                {
                    _errorDetails["Text"] = "Enter a name";
                    _errorString = "Errors in ATInputWindow class.";
                }
                else
                {
                    bool invalidCharacterFound = false;
                    if ((_invalidChars != null) && (_invalidChars.Length > 0))
                    {
                        foreach (char invalidChar in _invalidChars)
                        {
                            // The first forbidden character found sets the message and stops the
                            // scan; if none matches, both error stores are cleared.
                            if (_text.Contains(invalidChar.ToString()))
                            {
                                _errorDetails["Text"] = _invalidCharsMessage;
                                _errorString = "Errors in ATInputWindow class.";
                                invalidCharacterFound = true;
                                break;
                            }
                        }
                    }
                    if (!invalidCharacterFound)
                    {
                        ClearTextError();
                    }
                }
            }
        }

        public MessageButtonType ButtonType { get; private set; }

        public ILog Logger { get; set; }
        #endregion

        void OnInputTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            InputTextBox.Focus();
            // Selecting the prepopulated text lets the first keystroke replace it.
            InputTextBox.SelectAll();
        }

        public void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Enter pressed with Shift, Ctrl or another modifier does not submit.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                StartClosing();
            }
        }

        /// <summary>
        /// Triggers when the OK button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            StartClosing();
        }

        /// <summary>
        /// Triggers when the Cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Begins the ClosingAction if one is set and no validation errors exist
        /// </summary>
        public void StartClosing()
        {
            // Force a manual binding update since there's no way to do it from Xaml
            BindingExpression expression = InputTextBox.GetBindingExpression(TextBox.TextProperty);
            // Pushes the box's current content through the Text setter, which refreshes
            // _errorString before it is read below.
            expression.UpdateSource();

            // If we have an error from data binding - stop the window closing
            if (!string.IsNullOrWhiteSpace(_errorString))
            {
                InputTextBox.Focus();
            }
            else
            {
                // With a closing action, the window is handed to it and DialogResult is not set
                // here, so the action decides when to close.
                if (_closingAction != null)
                {
                    _closingAction(this);
                }
                else
                {
                    this.DialogResult = true;
                }
            }
        }
        
        #region Validation
        /// <summary>
        /// Clear the validation errors for the Text Property
        /// 
        /// </summary>
        private void ClearTextError()
        {
            _errorDetails["Text"] = string.Empty;
            _errorString = string.Empty;
        }

        /// <summary>
        /// Get an invalid string message
        /// </summary>
        /// <param name="invalidChars">Characters that aren't allowed</param>
        private static string GetInvalidCharMessage(char[] invalidChars)
        {
            StringBuilder invalidCharsMessageBuilder =  new StringBuilder();

            if ((invalidChars != null) && (invalidChars.Length > 0))
            {
                invalidCharsMessageBuilder.Append("Layout name can't contain ");

                // The loop writes every character but the last; for { '/', '\\', ':' } it writes
                // "/, \", the count above two adds a comma, then " or " and ':' follow, giving
                // "Layout name can't contain /, \, or :"; two characters give "a or b" with no
                // comma, one gives that character alone, and null or empty gives an empty string.
                for (int i = 0; i < invalidChars.Length - 1; i++)
                {
                    if (i != 0)
                    {
                        invalidCharsMessageBuilder.Append(", ");
                    }

                    invalidCharsMessageBuilder.Append(invalidChars[i]);
                }

                if (invalidChars.Length > 1)
                {
                    if (invalidChars.Length > 2)
                    {
                        invalidCharsMessageBuilder.Append(",");
                    }

                    invalidCharsMessageBuilder.Append(" or ");
                }

                invalidCharsMessageBuilder.Append(invalidChars[invalidChars.Length - 1]);
            }

            return invalidCharsMessageBuilder.ToString();
        }

        /// <summary>
        /// Same summary string that StartClosing uses to decide whether the window may close.
        /// </summary>
        public string Error
        {
            get
            {
                return _errorString;
            }
        }
        
        public string this[string columnName]
        {
            get
            {
                // Only "Text" exists in the dictionary, so any other column name throws
                // KeyNotFoundException.
                return _errorDetails[columnName];
            }
        }

        #endregion
    }
}
