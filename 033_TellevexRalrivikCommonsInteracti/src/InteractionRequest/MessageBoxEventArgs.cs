using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest
{
    /// <summary>
    /// The answer chosen in a message box. The values match those of <see cref="MessageBoxButtons"/>.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 4,
        Retry = 8,
        Ignore = 16,
        Yes = 32,
        No = 64
    }

    /// <summary>
    /// A message box a view model asks its view to show, with the callback that receives the
    /// answer.
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string title, string message, MessageBoxButtons buttons, MessageBoxIcon messageBoxIcon)
            : this(title, message, buttons, messageBoxIcon, null)
        {
        }

        public MessageBoxEventArgs(string title, string message, MessageBoxButtons buttons, MessageBoxIcon messageBoxIcon, Action<MessageBoxResult> callback)
            : this(title, message, buttons, messageBoxIcon, callback, null)
        {
        }

        public MessageBoxEventArgs(string title, string message, MessageBoxButtons buttons, MessageBoxIcon messageBoxIcon, Action<MessageBoxResult> callback, IDictionary<MessageBoxResult, string> customButtonNames)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            MessageBoxIcon = messageBoxIcon;
            Callback = callback;
            CustomButtonNames = customButtonNames;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public MessageBoxButtons Buttons { get; private set; }

        public MessageBoxIcon MessageBoxIcon { get; private set; }

        /// <summary>
        /// Gets the action that receives the chosen answer; may be null.
        /// </summary>
        public Action<MessageBoxResult> Callback { get; private set; }

        /// <summary>
        /// Gets the button labels used instead of the answers' names; may be null.
        /// </summary>
        public IDictionary<MessageBoxResult, string> CustomButtonNames { get; private set; }
    }

    /// <summary>
    /// Arguments of the message box's button click: the answer the button stands for.
    /// </summary>
    public class MessageBoxButtonClickEventArgs : EventArgs
    {
        public MessageBoxButtonClickEventArgs(MessageBoxResult result)
        {
            Result = result;
        }

        public MessageBoxResult Result { get; private set; }
    }
}
