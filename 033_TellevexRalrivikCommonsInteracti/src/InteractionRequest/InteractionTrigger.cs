using System;

namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest
{
    /// <summary>
    /// What a view listens to on a view model's trigger: an event trigger on <see cref="Raised"/>
    /// passes the raised arguments to its actions as their parameter.
    /// </summary>
    public interface IInteractionTrigger
    {
        /// <summary>
        /// Raised when the view model asks the view to act.
        /// </summary>
        event EventHandler Raised;
    }

    /// <summary>
    /// Lets a view model ask its view to do something (close, redraw, show a message) with no
    /// answer expected back.
    /// </summary>
    public class InteractionTrigger : IInteractionTrigger
    {
        public event EventHandler Raised;

        /// <summary>
        /// Asks the view to act, with no arguments.
        /// </summary>
        public void Raise()
        {
            Raise(EventArgs.Empty);
        }

        /// <summary>
        /// Asks the view to act; the arguments (such as a <see cref="MessageBoxEventArgs"/>) reach
        /// the view's actions as their parameter.
        /// </summary>
        /// <param name="args">arguments for the view</param>
        public void Raise(EventArgs args)
        {
            var handler = Raised;
            if (handler != null)
            {
                handler(this, args ?? EventArgs.Empty);
            }
        }
    }
}
