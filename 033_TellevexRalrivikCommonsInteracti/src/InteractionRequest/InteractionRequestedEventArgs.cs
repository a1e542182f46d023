using System;

namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest
{
    /// <summary>
    /// Arguments of <see cref="InteractionRequest{T}.Raised"/>: what the view shows, and what it
    /// calls when the interaction is over.
    /// </summary>
    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(IInteraction context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        /// <summary>
        /// Gets the context of the interaction, set as the data context of the view shown.
        /// </summary>
        public IInteraction Context { get; private set; }

        /// <summary>
        /// Gets the action the view calls once the interaction is over.
        /// </summary>
        public Action Callback { get; private set; }
    }
}
