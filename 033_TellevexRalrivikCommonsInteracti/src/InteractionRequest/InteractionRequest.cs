using System;

namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest
{
    /// <summary>
    /// Lets a view model ask its view for an interaction (usually a dialog) without knowing the
    /// view: the view's action listens to <see cref="Raised"/>, shows the context and calls the
    /// callback when done.
    /// </summary>
    /// <typeparam name="T">type of the context</typeparam>
    public class InteractionRequest<T> where T : IInteraction
    {
        /// <summary>
        /// Raised by <see cref="Raise"/>.
        /// </summary>
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>
        /// Asks the view for the interaction.
        /// </summary>
        /// <param name="context">what the view shows</param>
        /// <param name="callback">called with the context when the interaction is over</param>
        public void Raise(T context, Action<T> callback)
        {
            var handler = Raised;
            if (handler != null)
            {
                handler(this, new InteractionRequestedEventArgs(context, () =>
                {
                    if (callback != null)
                    {
                        callback(context);
                    }
                }));
            }
        }
    }
}
